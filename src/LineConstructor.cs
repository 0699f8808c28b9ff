/*
 * Draws a polyline from the points list: one edge instance per point and one line instance per
 * pair of neighbouring points, all children of this object in its local XY plane. rebuild matches
 * the instance counts to the points, lays them out and stores in distances each point's cumulative
 * path length as a 0–1 fraction. The updateProgress overloads then show the path up to a fraction
 * and shorten the segment that fraction falls inside; the Vector2 overload first derives the
 * fraction from a position. rebuild must run after points change and before any updateProgress,
 * since those index what it builds.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineConstructor : MonoBehaviour
{

    public GameObject edge;
    public GameObject line;

    [SerializeField]// Not NULL, load 0 or keep list of distances
    float [] distances;

    public float thickness = 1;

    public List<Vector2> points = new List<Vector2>();

    /// <summary>
    /// rebuild keeps edges at points.Count entries and lines at one fewer, with lines[i] spanning
    /// points[i] to points[i+1].
    /// </summary>
    List<GameObject> edges = new List<GameObject>();

    List<GameObject> lines = new List<GameObject>();

    public float progress = 1;

    void Start()
    {
        rebuild();
    }

    public void OnEnable()
    {
    }

    public void setInactive()
    {
        gameObject.SetActive(false);
    }
    [ContextMenu("rebuild")]
    public void rebuild()
    {
        // Any pending delayed call to setInactive is dropped, so the object is not hidden after
        // being rebuilt.
        CancelInvoke("setInactive");
        int edgesCount = edges.Count;
        int pointsCount = points.Count;
        int linesCount = lines.Count;

        // Surplus instances are destroyed from the end of the list; missing ones are instantiated
        // here and laid out below.
        if (pointsCount != edgesCount)
        {
            if (pointsCount < edgesCount)
            {
                for (; edgesCount > pointsCount; edgesCount--)
                {
                    Destroy(edges[edgesCount - 1]);
                    edges.RemoveAt(edgesCount - 1);
                }
            }

            else
            {
                for (; edgesCount < pointsCount; edgesCount++)
                {
                    var newEdge = Instantiate(edge);
                    edges.Add(newEdge);
                }
            }
        }
        // The Max keeps zero points from asking for minus one lines.
        if (Mathf.Max(pointsCount - 1,0) != linesCount)
        {
            if (Mathf.Max(pointsCount - 1,0) < linesCount)
            {
                for (; linesCount > Mathf.Max(pointsCount - 1,0); linesCount--)
                {
                    Destroy(lines[linesCount - 1]);
                    lines.RemoveAt(linesCount - 1);
                }
            }

            else
            {
                for (; linesCount < Mathf.Max(pointsCount - 1,0); linesCount++)
                {
                    var newLine = Instantiate(line);
                    lines.Add(newLine);
                }
            }
        }

        if(distances == null)
        {
            distances = new float[edgesCount];
        }
        else if (distances.Length != edgesCount)
        {
            System.Array.Resize(ref distances, edgesCount);
        }

        float totalDistance = 0;

        // перерисовываем точки
        for (int i = 0; i < edgesCount; i++)
        {
            if (edges[i] == null)
            {
                edges[i] = Instantiate(edge);
            }

            if (edges[i].transform.parent != transform)
            {
                edges[i].transform.parent = transform;
            }

            edges[i].transform.localPosition = new Vector3(points[i].x, points[i].y, 0);
            edges[i].transform.localRotation = Quaternion.identity;
            edges[i].transform.localScale = Vector3.one * thickness;

            // Each entry becomes the path length up to this point: points (0,0), (3,0), (3,4) give
            // 0, 3, 7, which the next step turns into 0, 3/7 ≈ 0.43 and 1.
            if (i == 0)
            {
                distances[i] = 0;
            }
            else
            {
                distances[i] = Vector2.Distance(points[i], points[i - 1]);// обновляем длину следующих сегментов линии
            }

            totalDistance += distances[i];
            distances[i] = totalDistance;
        }

        // With one point, or all points coinciding, the total is zero and every entry stays 0
        // instead of being divided by zero.
        if(totalDistance != 0)
        {
            for (int i = 0; i < edgesCount; i++)
            {
                distances[i] /= totalDistance;
            }
        }

        // перерисовываем линии

        for (int i = 0; i < linesCount; i++)
        {
            if (lines[i] == null)
            {
                lines[i] = Instantiate(line);
            }

            if (lines[i].transform.parent != transform)
            {
                lines[i].transform.parent = transform;
            }

            lines[i].transform.localPosition = new Vector3(points[i].x, points[i].y, 0);
            lines[i].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Atan2(points[i + 1].y - points[i].y, points[i + 1].x - points[i].x) * Mathf.Rad2Deg));
            // The x scale is the segment length, so the line prefab must reach one unit along +x
            // from its pivot for the segment to end exactly on point i+1.
            lines[i].transform.localScale = new Vector3(Vector2.Distance(points[i + 1], points[i]), thickness, thickness);
        }
    }

    /// <summary>
    /// Needs at least two points and a rebuild after the last change to points, since it reads
    /// points[idx+1] and distances for the chosen segment.
    /// </summary>
    public void updateProgress(Vector2 selfPosition)
    {
        int count = lines.Count;

        int idx = 0;
        Vector2 AB;
        Vector2 AC;
        float smallestAC = float.MaxValue;
        float dot = 0;
        float proj = 0;
        for(int i = 0; i < count; i++)
        {
            AB = points[i+1] - points[i];
            AC = selfPosition - points[i];

            // dot is the length of AC projected onto this segment; a positive value means the
            // position lies ahead of point i along it.
            dot = Vector2.Dot(AB, AC)/AB.magnitude;
            proj = Mathf.Sqrt(AC.sqrMagnitude - dot*dot);
            proj = Mathf.Max(AC.magnitude, proj);
            // Segment 0 is never chosen here, so idx stays 0 only when no later segment qualifies.
            if (smallestAC > proj && dot > 0 && i != 0)
            {
                smallestAC = proj;
                idx = i;
            }
        }
        AB = points[idx+1] - points[idx];
        AC = selfPosition - points[idx];
        // val is the fraction of the chosen segment reached: segment (3,0)-(3,4) and position
        // (3.5,1) give 4/16 = 0.25, so progress = 0.43 + 0.25 × 0.57 ≈ 0.57.
        float val = Vector2.Dot(AB, AC)/AB.sqrMagnitude;

        float clampVal = Mathf.Clamp01(val);
        Debug.Log("valdot = "+val);
        progress = (distances[idx+1] - distances[idx])*clampVal + distances[idx];

        updateProgress(progress); 
    }

    public void updateProgress()
    {
        progress = Mathf.Clamp01(progress);
        updateProgress(progress);
    }

    public void updateProgress(float progress)
    {
        progress = Mathf.Clamp01(progress);
        int edgesCount = edges.Count;
        int linesCount = lines.Count;
        for (int i = 0; i < edgesCount; i++)
        {
            edges[i].SetActive(distances[i] < progress);
        }

        
        for (int i = 0; i < linesCount; i++)
        {
            lines[i].SetActive(distances[i] < progress);
            // Only the segment containing progress is shortened: with progress 0.7 and fractions
            // 0.43 and 1, the second line gets 4 × (0.7 − 0.43) / 0.57 ≈ 1.9 of its 4 units.
            // Hidden lines keep whatever scale they had.
            if(distances[i+1] > progress && distances[i] < progress)
                lines[i].transform.localScale = new Vector3(Vector2.Distance(points[i + 1], points[i]) * (progress - distances[i]) / (distances[i + 1] - distances[i]), thickness, thickness);
            else
            if (distances[i] < progress)
                lines[i].transform.localScale = new Vector3(Vector2.Distance(points[i + 1], points[i]), thickness, thickness);
        }
    }
}
