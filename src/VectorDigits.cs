/*
 * Draws the digits 0 to 9 as line strokes with the Shapes library. Digits holds one shape per
 * digit, indexed by value, and each shape is a list of polylines in a box from -1 to 1.
 * DrawVectorDigit scales each polyline into the requested rectangle and draws its consecutive
 * points as segments.
 */
using System.Collections.Generic;
using Shapes;
using UnityEngine;

public static class VectorDigits
{
    /// <summary>
    /// The outer index is the digit drawn, so reordering entries changes which glyph each number
    /// shows. A shape with several arrays draws each array as its own unconnected stroke.
    /// </summary>
    static readonly List<List<Vector2[]>> Digits = new List<List<Vector2[]>>()
{
    new(){
        new Vector2[]
        {
            new Vector2(1f,1f),
            new Vector2(1f,-1f),
            new Vector2(-1f,-1f),
            new Vector2(-1f,1f),
            new Vector2(1f,1f),
        }
    },

    new List<Vector2[]>
    {
        new Vector2[]
        {
             new Vector2(0f,1f),
             new Vector2(0f,-1f),
        }
    },

    new List<Vector2[]>()
    {
        new Vector2[]
        {
            new Vector2(-1f,1f),
            new Vector2(1f,1f),
            new Vector2(1f,0f),
            new Vector2(-1f,0f),
            new Vector2(-1f,-1f),
            new Vector2(1f,-1f),
        }
    },

    new List<Vector2[]>()
    {
        new Vector2[]
        {
            new Vector2(-1f,1f),
            new Vector2(1f,1f),
            new Vector2(1f,-1f),
            new Vector2(-1f,-1f),
        },
        new Vector2[]
        {
            new Vector2(-1f,0f),
            new Vector2(1f,0f),
        }
    },

    new List<Vector2[]>()
    {
        new Vector2[]
        {
            new Vector2(-1f,1f),
            new Vector2(-1f,0f),
            new Vector2(1f,0f),
        },
        new Vector2[]
        {
            new Vector2(1f,1f),
            new Vector2(1f,-1f),
        }
    },

    new List<Vector2[]>()
    {
        new Vector2[]
        {
            new Vector2(1,1),
            new Vector2(-1,1),
            new Vector2(-1,0f),
            new Vector2(1f,0f),
            new Vector2(1f,-1f),
            new Vector2(-1,-1f),
        }
    },

    new List<Vector2[]>()
    {
        new Vector2[]
        {
            new Vector2(-1,1),
            new Vector2(-1,-1f),
            new Vector2(1,-1f),
            new Vector2(1f,0),
            new Vector2(-1f,0f),
        }
    },
    new List<Vector2[]>()
    {
        new Vector2[]
        {
            new Vector2(-1,1),
            new Vector2(1,1),
            new Vector2(1,-1f),
        }
    },

    new List<Vector2[]>()
    {
        new Vector2[]
        {
            new Vector2(1,1),
            new Vector2(1,-1f),
            new Vector2(-1,-1f),
            new Vector2(-1,1),
            new Vector2(1,1),
        },
         new Vector2[]
        {
            new Vector2(-1f,0),
            new Vector2(1f,0f),
        }
    },
     new List<Vector2[]>()
    {
        new Vector2[]
        {
            new Vector2(1,0),
            new Vector2(-1,0f),
            new Vector2(-1,1),
            new Vector2(1,1f),
            new Vector2(1,-1),
        }
    }
};

    public static void DrawVectorDigit(int digit, float x, float y, float width, float height)
    {
        // The remainder maps 13 to 3, but a negative input stays negative (-3 stays -3), and the
        // clamp then turns it into 0.
        digit = digit % 10;
        digit = Mathf.Clamp(digit, 0, 9);

        // Halving turns the unit coordinates into half-box offsets. With x 0, y 0, width 10 and
        // height 20, the point (-1, 1) maps to (0, 10) and (1, -1) maps to (10, -10), so x is the
        // left edge and y is the vertical centre.
        width = width * 0.5f;
        height = height * 0.5f;

        foreach (var element in Digits[digit])
        {
            // Stops one short of the end so each point pairs with the next one; a one-point
            // polyline draws nothing.
            for (int i = 0; i < element.Length - 1; i++)
            {
                var a = element[i];
                a.x = (a.x) * (width) + x + width;
                a.y = (a.y) * (height) + y;

                var b = element[i + 1];
                b.x = (b.x) * (width) + x + width;
                b.y = (b.y) * (height) + y;

                Draw.Line(a, b);
            }
        }
    }
}
