/*
 * Live physics tuning. Every frame it copies its inspector values into the global Physics
 * settings. Once the ball is found, it also copies them into the ball's Rigidbody, the
 * ClickRenderLineScript controls and BallSlowing, so edits take effect at once. WaitForSpawn polls
 * once a second for the object tagged Controls until it has a Rigidbody. The global settings apply
 * even before then, while the per-ball part is skipped with a log every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhysicsTesting : MonoBehaviour
{

	public static PhysicsTesting singleton;

	[Space()]
	public bool autoSimulation = true;

	public float bounceThreshold = 2f;
	public float defaultContactOffset = 0.01f;
	public int defaultSolverIterations = 6;
	public int defaultSolverVelocityIterations = 1;
	public Vector3 gravity = new Vector3(0.0f, -9.81f, 0.0f);
	public float sleepThreshold = 0.005f;

	[Header("Player's rigidbody")]
	public float maxAngularVelocity = 7f;
	public float angularDrag = 0.05f;
	public bool isDebugging = false;
	public float drag = 0f;
	public float mass = 1f;
	public float maxDepenetrationVelocity = 2f;
	public float sleepThresholdPlayer = 0.01f;
	public int solverIterations = 6;
	public int solverVelocityIterations = 1;
	public bool useGravity = true;

	[Space()]

	public float velocityToSlow = 5f;
	public float lerpTime = 0.3f;

	[Space()]

	public Rigidbody rb;

	[Header("Player's controls")]
	public ForceMode shotMode = ForceMode.Impulse;
	public float shotForce = 1f;
	public float forceDivider = 20f;
	public float minShotForce = 0.1f;
	public ClickRenderLineScript controls;
	public BallSlowing ballSlowing;

	// Use this for initialization
	void Start()
	{
		// Set in Start rather than Awake; with several instances, the last one to start wins.
		singleton = this;
		StartCoroutine(WaitForSpawn());
	}

	// Update is called once per frame
	void Update()
	{
		Physics.autoSimulation = autoSimulation;
		Physics.bounceThreshold = bounceThreshold;
		Physics.defaultContactOffset = defaultContactOffset;
		Physics.defaultSolverIterations = defaultSolverIterations;
		Physics.defaultSolverVelocityIterations = defaultSolverVelocityIterations;
		Physics.gravity = gravity;
		Physics.sleepThreshold = sleepThreshold;

		if (rb == null)
		{
			Debug.Log("Rigidbody is null");
			return;
		}

		rb.angularDrag = angularDrag;
		rb.drag = drag;
		rb.mass = mass;
		rb.maxAngularVelocity = maxAngularVelocity;
		rb.maxDepenetrationVelocity = maxDepenetrationVelocity;
		rb.sleepThreshold = sleepThresholdPlayer;
		rb.solverIterations = solverIterations;
		rb.solverVelocityIterations = solverVelocityIterations;
		rb.useGravity = useGravity;

		// These rely on controls and ballSlowing being filled together with rb, as WaitForSpawn
		// does.
		controls.shotForce = shotForce;
		controls.shotMode = shotMode;
		controls.forceDivider = forceDivider;
		controls.minShotForce = minShotForce;

		ballSlowing.velocityToSlow = velocityToSlow;
		ballSlowing.lerpingTime = lerpTime;

		if (isDebugging)
		{
			Debug.Log(string.Format("Position = {0}, rotation = {1},\n velocity = {2}, angularVelocity = {3}  velMagnitude = {4}, angVelMagnitde = {5}",rb.position,rb.rotation.eulerAngles,rb.velocity,rb.angularVelocity,rb.velocity.magnitude,rb.angularVelocity.magnitude));
		}
	}

	IEnumerator WaitForSpawn()
	{
		// If the Controls object exists but its ball has no Rigidbody, rb stays null and the
		// search repeats after another second.
		while (rb == null)
		{
			var go = GameObject.FindGameObjectWithTag("Controls");
			if (go)
			{
				controls = go.GetComponent<ClickRenderLineScript>();
				rb = controls.ball.GetComponent<Rigidbody>();
				ballSlowing = rb.GetComponent<BallSlowing>();
			}
			if (isDebugging)
			{
				Debug.Log("Getting rigidbody");
			}
			// The wait also runs after a successful find, so the final debug log appears one
			// second later.
			yield return new WaitForSeconds(1f);

		}
		if (isDebugging)
		{
			Debug.Log("Rigidbody = " + rb);
		}

	}

}
