using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug graphs that NetworkGraph plots into. Each named graph keeps its latest points; nothing
/// is drawn, so the colour and screen rectangle of a plot are not kept.
/// </summary>
public class GraphManager : MonoBehaviour
{
    /// <summary>
    /// The GraphManager in the scene, set when it wakes; null when there is none.
    /// </summary>
    public static GraphManager Graph { get; private set; }

    private const int MaxPoints = 100;

    private readonly Dictionary<string, Queue<float>> graphs = new Dictionary<string, Queue<float>>();

    private void Awake()
    {
        if (Graph == null)
        {
            Graph = this;
        }
    }

    private void OnDestroy()
    {
        if (Graph == this)
        {
            Graph = null;
        }
    }

    /// <summary>
    /// Adds a point to the named graph; the oldest point drops out past MaxPoints.
    /// </summary>
    public void Plot(string name, float value, Color color, Rect rect)
    {
        Queue<float> points;
        if (!graphs.TryGetValue(name, out points))
        {
            points = new Queue<float>();
            graphs[name] = points;
        }

        points.Enqueue(value);
        if (points.Count > MaxPoints)
        {
            points.Dequeue();
        }
    }

    public void Reset(string name)
    {
        graphs.Remove(name);
    }
}
