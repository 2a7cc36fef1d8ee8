using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug graphs that NetworkGraph plots into. Each named graph keeps its latest points with the
/// colour and screen rectangle it was last plotted with; nothing is drawn.
/// </summary>
public class GraphManager : MonoBehaviour
{
    /// <summary>
    /// The GraphManager in the scene, set when it wakes; null when there is none.
    /// </summary>
    public static GraphManager Graph { get; private set; }

    private const int MaxPoints = 100;

    private class Series
    {
        public readonly Queue<float> points = new Queue<float>();
        public Color color;
        public Rect rect;
    }

    private readonly Dictionary<string, Series> graphs = new Dictionary<string, Series>();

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
        Series series;
        if (!graphs.TryGetValue(name, out series))
        {
            series = new Series();
            graphs[name] = series;
        }

        series.color = color;
        series.rect = rect;
        series.points.Enqueue(value);
        if (series.points.Count > MaxPoints)
        {
            series.points.Dequeue();
        }
    }

    public void Reset(string name)
    {
        graphs.Remove(name);
    }
}
