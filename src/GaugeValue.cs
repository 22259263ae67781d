/*
 * Holding Right Arrow raises Value and Left Arrow lowers it, at Speed per second; Right wins when
 * both are held.
 */
using UnityEngine;

public class GaugeValue : MonoBehaviour
{
    public float Value;
    public float Speed = 300;

    void Update()
    {
        if (Input.GetKey(KeyCode.RightArrow))
        {
            Value += Speed * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.LeftArrow))
        {
            Value -= Speed * Time.deltaTime;
        }
    }
}
