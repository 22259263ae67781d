/*
 * Exposes a countermeasure's type and GameObject; a MonoBehaviour implementation satisfies
 * gameObject through its inherited property.
 */
using UnityEngine;

namespace Falcon.Targeting
{
    public interface ICountermeasure
    {
        CountermeasureType CountermeasureType { get; }

        GameObject gameObject { get; }
    }
}
