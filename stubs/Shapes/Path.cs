// Stand-in for the Shapes library's point paths (PointPath<T>, PolygonPath): the points, kept until disposed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Shapes
{
    public class PointPath<T> : IDisposable
    {
        readonly List<T> m_Points = new List<T>();
        bool m_Disposed;

        public int Count => m_Points.Count;

        public T this[int index] => m_Points[index];

        public void AddPoint(T p)
        {
            ThrowIfDisposed();
            m_Points.Add(p);
        }

        public void AddPoints(IEnumerable<T> pts)
        {
            ThrowIfDisposed();
            m_Points.AddRange(pts);
        }

        internal void ThrowIfDisposed()
        {
            if (m_Disposed) throw new ObjectDisposedException(GetType().Name, "The path has been disposed.");
        }

        public void Dispose()
        {
            m_Disposed = true;
            m_Points.Clear();
        }
    }

    public class PolygonPath : PointPath<Vector2>
    {
    }
}
