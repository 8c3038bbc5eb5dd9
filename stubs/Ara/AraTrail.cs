// Stand-in for the Ara trail renderer: keeps its settings and the points it is given; builds and draws no mesh.
using System.Collections.Generic;
using UnityEngine;

namespace Ara
{
    public class AraTrail : MonoBehaviour
    {
        public struct Point
        {
            public Vector3 position;
            public Vector3 velocity;
            public Vector3 tangent;
            public Vector3 normal;
            public Vector3 perlinDirection;
            public Color color;
            public float thickness;
            public float life;
            public float texcoord;
            public bool discontinuous;
        }

        public event System.Action onUpdatePoints;

        public List<Point> points = new List<Point>();
        public bool emit = true;
        public float thickness = 0.1f;
        public int smoothness = 1;
        public Gradient colorOverTime = new Gradient();
        public bool enablePhysics;
        public Vector3 gravity;
        public bool perlinNoise;
        public bool replayRecording;
        public int replayID;
        public Material[] materials = new Material[1];

        private Mesh trailMesh;

        public Mesh mesh
        {
            get
            {
                if (trailMesh == null)
                    trailMesh = new Mesh();
                return trailMesh;
            }
        }

        public void Clear()
        {
            points.Clear();
        }

        // Takes the given points as the whole trail; no mesh is built, so snapping its head changes nothing here.
        public void SetPoints(List<Point> newPoints, bool snapLastPoint)
        {
            points.Clear();
            points.AddRange(newPoints);
            onUpdatePoints?.Invoke();
        }
    }
}
