/*
 * Each frame, LookRotation aims the forward axis at the main camera, then a 180° local yaw turns
 * it to face directly away.
 */
using UnityEngine;


public class LookAtCamera : MonoBehaviour 
{
	private Camera mainCamera;
	
	private void Start()
	{
		mainCamera = Camera.main;
		LookAt();
	}
	
	private void Update()
	{
		LookAt();
	}
	
	private void LookAt()
	{		
		Vector3 direction = mainCamera.transform.position - transform.position;
		Quaternion rotation = Quaternion.LookRotation(direction);
		
		transform.rotation = rotation;
		transform.Rotate(0,180,0);
	}
}
