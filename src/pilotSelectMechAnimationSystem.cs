using UnityEngine;

public class pilotSelectMechAnimationSystem : MonoBehaviour
{
    public Animator animator;

    private readonly int inStorageParam = Animator.StringToHash("inStorage");
    private readonly int pilotScreenWeightParam = Animator.StringToHash("pilotSelectScreenWeight");

    // Start is called before the first frame update
        void Start()
    {
        // The animator must be assigned before Start, which sets storage and full pilot-select
        // weight.
        animator.SetBool(inStorageParam,true);
        animator.SetFloat(pilotScreenWeightParam,1);
    }

    // Update is called once per frame
    void Update()
    {

    }

}
