/*
 * Declares a MonoBehaviour whose Start and Update are empty.
 */
using UnityEngine;

public class TreeAndRock : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
