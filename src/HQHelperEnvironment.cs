/*
 * Scrolls a looping strip of background tiles along local X while the vehicle moves. Awake creates
 * a hidden pool of instances for each tile prefab and lays out the first row. Each frame, Update
 * advances transformMoved by speed. After every tileSize of travel it recycles the oldest tile and
 * appends a random one at the far end. HQHelperRoot sets speed by movement mode, and virtualMode
 * stops the scrolling.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using System.Linq;
using UnityEngine;

public class HQHelperEnvironment : MonoBehaviour
{
    public float speed = 20f;
    public float tileSize = 100f;
    public int instanceCount = 9;

    public float accumulatedPosition = 0f;
    public bool nameInstancesByIndex = false;
    public Transform transformVirtualMode;
    public Transform transformMoved;
    public Transform transformBackground;
    public List<BackgroundTile> tilesPrimary;
    private List<GameObject> tileInstancesPrimary = new List<GameObject>();

    private bool initialized = false;
    private bool virtualMode = false;
    private int instanceCountInitialized = 3;

    private void Awake()
    {
        this.initialized = true;
        // The clamp keeps the row between 1 and 8 tiles, so the default of 9 gives 8.
        this.instanceCountInitialized = Mathf.Clamp(this.instanceCount, 1, 8);
        for (int i = 0; i < this.tilesPrimary.Count; i++)
        {
            BackgroundTile tile = this.tilesPrimary[i];
            if (tile.prefab == null) { continue; }
            tile.instances = new List<GameObject>();
            // Each prefab gets as many instances as the row holds. At most count minus one tiles
            // are active when a tile is added, so whichever prefab is picked still has a hidden
            // instance.
            for (int j = 0; j < instanceCountInitialized; j++)
            {
                GameObject instance = UnityEngine.Object.Instantiate<GameObject>(tile.prefab);
                instance.name = string.Format("{0}_{1}", tile.prefab.name, j);
                instance.SetActive(false);
                instance.transform.parent = this.transformBackground;
                UtilityTransform.SetLocalTransformationToZero(instance.transform);
                tile.instances.Add(instance);
            }
        }

        // Sets the starting offset of transformMoved. With tileSize 100 and 8 tiles, x = (100 * 7
        // - 100) * 0.5 = 300.
        this.transformMoved.localPosition = new Vector3((this.tileSize * (this.instanceCountInitialized - 1) - this.tileSize) * 0.5f, 0f, 0f);

        this.tileInstancesPrimary = new List<GameObject>();
        for (int i = 0; i < instanceCountInitialized; i++)
        {
            AddTile(i);
        }
    }

    private void Update()
    {
        if (initialized == false || virtualMode) { return; }

        float deltaMove = speed * Time.deltaTime;
        // accumulatedPosition tracks travel since the last recycle and is separate from
        // transformMoved's position.
        this.accumulatedPosition += speed * Time.deltaTime;
        this.transformMoved.localPosition = new Vector3(this.transformMoved.localPosition.x + deltaMove, 0f, 0f);

        // Example: at speed 20 and tileSize 100, a tile is recycled about every five seconds. Any
        // distance past tileSize carries over into the next cycle.
        if (this.accumulatedPosition > tileSize)
        {
            GameObject instanceRemoved = this.tileInstancesPrimary[0];
            this.tileInstancesPrimary.RemoveAt(0);
            instanceRemoved.SetActive(false);
            if (nameInstancesByIndex)
            {
                instanceRemoved.name = "inactive";
            }

            this.accumulatedPosition -= this.tileSize;
            
            Vector3 offset = new Vector3(this.tileSize, 0f, 0f);
            // Moves transformMoved and every remaining tile back by tileSize, so coordinates stay
            // near their starting range instead of growing without limit.
            this.transformMoved.localPosition -= offset;
            {
                for (int i = this.tileInstancesPrimary.Count - 1; i >= 0; i--)
                {
                    this.tileInstancesPrimary[i].transform.localPosition -= offset;
                }
            }

            // After the shift, the freed slot is the last one, at index count minus one.
            AddTile(instanceCountInitialized - 1);
        }
    }

    private void AddTile(int offsetIndex)
    {
        // Refuses a tile only when the row already holds more than instanceCountInitialized tiles.
        if (this.tileInstancesPrimary.Count > this.instanceCountInitialized)
        {
            Debug.Log(String.Format("Can't add any more tiles, cancelling request to add one with offset index {0}", offsetIndex));
            return;
        }

        Vector3 offset = new Vector3(this.tileSize * offsetIndex, 0f, 0f);

        // The prefab is chosen uniformly at random for each slot, so neighbouring tiles can
        // repeat.
        int index = Random.Range(0, this.tilesPrimary.Count);
        BackgroundTile tileToAdd = this.tilesPrimary[index];

        bool found = false;
        for (int i = 0; i < tileToAdd.instances.Count; i++)
        {
            GameObject instanceCurrent = tileToAdd.instances[i];
            // An inactive instance counts as free. activeSelf is the only marker of whether an
            // instance is in use.
            if (!instanceCurrent.activeSelf)
            {
                found = true;
                this.tileInstancesPrimary.Add(instanceCurrent);
                instanceCurrent.transform.localPosition = offset;
                instanceCurrent.gameObject.SetActive(true);
                break;
            }
        }

        if (!found)
        {
            Debug.Log("Failed to add a tile");
        }

        if (nameInstancesByIndex)
        {
            for (int i = 0; i < this.tileInstancesPrimary.Count; i++)
            {
                // Debug naming: each instance is named by its row position, with 0 at the end
                // where tiles are removed.
                this.tileInstancesPrimary[i].name = i.ToString();
            }
        }
    }

    [Serializable]
    public class BackgroundTile
    {
        public GameObject prefab;
        public List<GameObject> instances;
    }
}
