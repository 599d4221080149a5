/*
 * Component whose Start and Update are both empty, so it does nothing.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {
	
	void Start () {
	}
	
	void Update () {
	}
}
