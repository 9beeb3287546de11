using UnityEngine;

public class carSpawner : MonoBehaviour {

	public GameObject[] carsToSpawn;
	int spawnCount;

	// Use this for initialization
	void Start () {
		spawnCount = 0;
		if (carsToSpawn.Length > 0) {
			// Invoke finds spawnCar by name, so renaming the method silently breaks spawning.
			Invoke ("spawnCar", 10);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void spawnCar() {
		carsToSpawn [spawnCount].SetActive (true);
		spawnCount++;

		// Stopping after the last car keeps spawnCount inside the array.
		if (spawnCount < carsToSpawn.Length) {
			Invoke ("spawnCar", 10);
		}
	}
}
