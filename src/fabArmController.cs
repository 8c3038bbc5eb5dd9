using UnityEngine;

public class fabArmController : MonoBehaviour
{
    public Animator fabAnimator;
    public int fabArmIndex;

    /// <summary>
    /// Raises layer fabArmIndex to full weight on enable. Nothing here lowers it again.
    /// </summary>
    private void OnEnable()
    {
        fabAnimator.SetLayerWeight(fabArmIndex, 1f);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
