// A plain stand-in for the Unity engine, written for this project: navigation on a flat floor.
// An agent walks a straight line to its destination at its own height; an enabled obstacle's
// collider on that line ends the path just before it.
using System;
using System.Linq;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        /// <summary>The whole floor is walkable, so the point asked for is the point found.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshObstacle : Behaviour { }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool isStopped;
        Vector3 target;
        Vector3 pathEnd;
        bool hasPath;

        /// <summary>True from SetDestination until the agent's next update works the path out.</summary>
        public bool pathPending { get; private set; }
        public NavMeshPathStatus pathStatus { get; private set; }
        /// <summary>Distance to the end of the path, which is short of the destination when the path is partial.</summary>
        public float remainingDistance { get; private set; }
        public Vector3 destination { get => target; set => SetDestination(value); }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasPath = pathPending = true;
            Plan();
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            Plan();
            return true;
        }

        void Plan()
        {
            Vector3 from = transform.position, to = new Vector3(target.x, from.y, target.z);
            Vector3 direction = (to - from).normalized;
            float length = Vector3.Distance(from, to);
            pathEnd = to;
            pathStatus = NavMeshPathStatus.PathComplete;
            foreach (NavMeshObstacle obstacle in EngineHost.Live<NavMeshObstacle>().Where(o => o.enabled))
            {
                Collider box = obstacle.GetComponent<Collider>();
                if (box == null) continue;
                float entry = box.Entry(new Vector3(from.x, box.worldCenter.y, from.z), direction);
                if (entry >= length) continue;
                length = entry;
                pathEnd = from + direction * Math.Max(0f, entry - 0.1f);
                pathStatus = NavMeshPathStatus.PathPartial;
            }
            remainingDistance = hasPath ? Vector3.Distance(from, pathEnd) : 0f;
        }

        /// <summary>Each frame the path is worked out again; the agent walks it, facing the way it goes, until within stoppingDistance.</summary>
        internal override void Tick()
        {
            if (!hasPath) return;
            pathPending = false;
            Plan();
            if (isStopped || remainingDistance <= stoppingDistance) return;
            Vector3 way = (pathEnd - transform.position).normalized;
            transform.position += way * Math.Min(speed * Time.deltaTime, remainingDistance);
            transform.rotation = Quaternion.LookRotation(way);
            Plan();
        }
    }
}
