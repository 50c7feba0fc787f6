/*
 * A Unity component whose Start and Update run no code.
 */
using UnityEngine;

public class BuildingDestination : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
}
