using UnityEngine;

namespace Falcon.Utilities
{
    public static class FormationBuilder
    {
        /// <summary>
        /// Integer division: 5 aircraft at spacing 10 gives (2+1)*10 = 30.
        /// </summary>
        public static float GetVeeWidth(float spacing, int formationSize)
        {
            return (formationSize / 2 + 1) * spacing;
        }

        public static float GetLineWidth(float spacing, int formationSize)
        {
            return (formationSize / 2 + 1) * spacing;
        }

        //  Offsets

        /// <summary>
        /// Gets formation offset in a V-shape
        /// </summary>
        /// <param name="position">Current index in formation</param>
        /// <param name="spacing">Spacing between aircraft that are side by side</param>
        public static Vector3 GetOffsetVee(int position, float spacing)
        {
            // Index 0 leads; odd indices go right, even ones left, in pairs, each pair half a
            // spacing further back. With spacing 10: 1 is (10,0,-5), 2 is (-10,0,-5), 3 is
            // (20,0,-10).
            return new Vector3(spacing * ((position + 1) / 2) * ((position % 2 == 0) ? -1 : 1), 0.0f, -(spacing * 0.5f) * ((position + 1) / 2));
        }

        /// <summary>
        /// Gets formation offset in a line
        /// </summary>
        /// <param name="position">Current index in formation</param>
        /// <param name="spacing">Spacing between aircraft</param>
        public static Vector3 GetOffsetLine(int position, float spacing)
        {
            // Same side-by-side pattern as the vee with no depth, so the leader is in the middle.
            return new Vector3(spacing * ((position + 1) / 2) * ((position % 2 == 0) ? -1 : 1), 0.0f, 0.0f);
        }

        /// <summary>
        /// Rows of three (middle, left, right), each row one spacing behind the last: index 4 is
        /// (-s,0,-s).
        /// </summary>
        public static Vector3 GetOffset3WideBox(int position, float spacing)
        {
            Vector3 off = Vector3.zero;
            if ((position % 3) == 1)
            {
                off.x = -spacing;
            }
            else if ((position % 3) == 2)
            {
                off.x = spacing;
            }

            Vector3 boff = Vector3.zero;
            boff.z -= ((position / 3) * spacing);

            return off + boff;
        }
    }
}
