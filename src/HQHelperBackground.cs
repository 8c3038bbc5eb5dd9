using UnityEngine;
using System.Collections.Generic;

public class HQHelperBackground : MonoBehaviour
{
    public float speed = 1f;
    public float tileSize = 100f;
    public int instanceCount = 3;
    public List<BackgroundTile> tilesPrimary;

    private List<GameObject> tileInstancesPrimary = new List<GameObject>();
    private float resetThreshold = 100f;
    private int instanceCountInitialized = 3;
    private bool initialized;

	private void Initialize()
	{
		initialized = true;

		// Initialize tile instances
		{
			// Before we start instantiating tiles, make sure there's enough room for them so that first two can also move and are gone only before last two arrive
			instanceCountInitialized = Mathf.Clamp(instanceCount, 1, 7);
			// The reset line sits half the row length behind the origin; for example 3 tiles of
			// 100 give -150, so a tile is recycled only after passing that x.
			resetThreshold = -tileSize * instanceCountInitialized * 0.5f;

			int count = tilesPrimary.Count;
			for (int i = 0; i < count; i++)
			{
				BackgroundTile tile = tilesPrimary[i];
				// Tiles without a prefab get no instance list; AddTile passes over them when it
				// picks one at random.
				if (tile.prefab == null) continue;

				tile.instances = new List<GameObject>();

				for (int j = 0; j < instanceCountInitialized; j++)
				{
					GameObject o = (GameObject)Object.Instantiate(tile.prefab);
					o.name = string.Format("{0}_{1}", tile.prefab.name, j);
					o.SetActive(false);
					o.transform.parent = this.transform;
					UtilityTransform.SetLocalTransformationToZero(o.transform);
					tile.instances.Add(o);
				}
			}
		}

		// We'll be placing instances behind each other
		tileInstancesPrimary = new List<GameObject>();

		for (int j = 0; j < instanceCountInitialized; j++)
		{
			// Each starting tile is placed one tile further along from the reset line, so the row
			// spans from resetThreshold + tileSize onward.
			AddTile(j, resetThreshold);
		}
	}

	private void Update()
    {
		if (!initialized)
		{
			this.Initialize();
		}

        // Determine movement
        Vector3 offset = Vector3.right * speed * Time.deltaTime;
        bool insertNewTile = false;
		// Reverse iteration lets RemoveAt run without skipping the next element.
		float originX = this.resetThreshold;

        // Move tiles from higher index to lower ones and reset any tile that reaches or exceeds reset threshold
        for (int i = tileInstancesPrimary.Count -1; i >= 0; i--)
        {
            GameObject tileInstance = tileInstancesPrimary[i];
            tileInstance.transform.localPosition -= offset;

			if (tileInstance.transform.localPosition.x < this.resetThreshold)
			{
				insertNewTile = true;
				originX = tileInstance.transform.localPosition.x;

				tileInstance.gameObject.SetActive(false);
				tileInstancesPrimary.RemoveAt(i);
			}
		}

		// Need to insert a replacement tile
		if (insertNewTile)
		{
			// The replacement goes one full row length beyond the x where the removed tile
			// crossed, so spacing stays continuous; only one tile is added per frame even if
			// several were removed.
			AddTile(instanceCountInitialized - 1, originX);
		}
	}

	private void AddTile(int offsetIndex, float origin)
	{
		// Guard only trips once the row already holds more than the initialized count.
		if (tileInstancesPrimary.Count > instanceCountInitialized)
		{
			Debug.Log(string.Format("Can't add any more tiles, cancelling request to add one with offset index {0}", offsetIndex));
			return;
		}
		
		// New tile will spawn at the end of the queue
		Vector3 positionNew = new Vector3(origin + tileSize * (offsetIndex + 1), 0f, 0f);

		// Pick a random tile type
		int randomIndex = Random.Range(0, tilesPrimary.Count);
		for (int k = 0; k < tilesPrimary.Count && tilesPrimary[randomIndex].prefab == null; k++)
		{
			randomIndex = (randomIndex + 1) % tilesPrimary.Count;
		}
		BackgroundTile tile = tilesPrimary[randomIndex];
		
		// Find the first inactive instance for this tile and use that
		bool foundInstance = false;
		// Each tile type owns instanceCountInitialized pooled objects; if all are active the
		// request fails and the row stays one tile short.
		for (int i = 0; i < tile.instances.Count; i++)
		{
			GameObject tileInstance = tile.instances[i];

			// Found a deactivated instance - use that and move on
			if (!tileInstance.activeSelf)
			{
				foundInstance = true;
				tileInstancesPrimary.Add(tileInstance);
				tileInstance.transform.localPosition = positionNew;
				tileInstance.gameObject.SetActive(true);
				break;
			}
		}

		if (!foundInstance)
		{
			Debug.Log("Failed to add a tile");
		}
	}

	[System.Serializable]
	public class BackgroundTile
	{
		public GameObject prefab;
		public List<GameObject> instances;
	}
}
