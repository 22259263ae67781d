/*
 * Draws a drifting trail behind this object with a LineRenderer. Each frame it may push a new
 * SuperTrailPoint onto the head of a linked list and drop the expired tail. It then advances every
 * point and copies their positions, newest first, into a reused array that feeds the line.
 */
using System.Collections.Generic;
using System.Linq;
using Falcon.Utilities;
using Falcon.World;
using UnityEngine;

public class SuperTrail : MonoBehaviour
{
    public float timeToLive = 3;
    public float minDistance = 10;
    public float jiggle = 10;
    public Material material;
    public LineRenderer line;

    private LinkedList<SuperTrailPoint> points = new();
    private Vector3[] positions = new Vector3[1000];
    private float seed;

    void Awake()
    {
        seed = Random.Range(0f, 1000f);
    }

    void Update()
    {
        if (points.Count > 0)
        {
            // A point is added only after the object moves more than minDistance from the newest
            // point, so spacing follows distance rather than frame rate.
            if (Maths.IsDistanceFurtherThan(transform.position, points.First.Value.position, minDistance))
            {
                points.AddFirst(new SuperTrailPoint(transform.position, timeToLive, seed));
            }
        }
        else
        {
            points.AddFirst(new SuperTrailPoint(transform.position, timeToLive, seed));
        }

        // Only the oldest point is checked, so at most one point is removed per frame.
        if (points.Count > 0 && points.Last.Value.IsDead)
        {
            points.RemoveLast();
        }

        int positionIndex = 0;
        if (points.Count > 0)
        {
            LinkedListNode<SuperTrailPoint> listNode = points.First;

            for (; ; )
            {
                listNode.Value.Update(Time.deltaTime);
                positions[positionIndex] = listNode.Value.position;
                positionIndex++;

                if (listNode == points.Last)
                {
                    break;
                }
                listNode = listNode.Next;
            }
        }

        line.positionCount = positionIndex;
        line.SetPositions(positions);
    }
}
