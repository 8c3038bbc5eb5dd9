/*
 * Hands out empty GameObjects used as positioned emitters for audio events, cycling round-robin
 * through a fixed pool of 150 objects. The pool is created on the first request under a container
 * kept across scene loads. An object is handed out again after 150 further requests, with no check
 * of whether an earlier caller still uses it.
 */
using UnityEngine;

namespace PhantomBrigade.Game.Systems
{
    public static class AudioLinkService
    {
        private static System.Collections.Generic.List<GameObject> links;
        private static int linkLimit = 150;
        private static int currentLink = 0;

        private static void InitializeLinks()
        {
            links = new System.Collections.Generic.List<GameObject>();
            var container = new GameObject("_Audio_View");

            GameObject.DontDestroyOnLoad(container.gameObject);

            for (int i = 0; i < linkLimit; i++)
            {
                var newLink = new GameObject(string.Format("Audio_Link_{0}", i));
                newLink.transform.parent = container.transform;
                links.Add(newLink);
            }
        }

        public static GameObject GetNextLink()
        {
            if (links == null)
            {
                InitializeLinks();
            }

            // The index moves before it is read, so the first call returns index 1, and index 0
            // comes up on the 150th call, when 150 wraps to 0.
            currentLink++;

            if (currentLink >= linkLimit)
            {
                currentLink = 0;
            }

            return links[currentLink];
        }
    }
}
