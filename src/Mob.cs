/*
 * Drives a patrolling mob with a stack of nested states on an ObjectStateMachine. Idle hands over
 * at once to Patrol. Patrol walks to point B and then back and forth between A and B. Each walk
 * first enters HeadToState to turn toward the target. When the turn exits, WalkToState resumes and
 * tweens the move. When the move exits, Patrol resumes and reads the finished walk's label to pick
 * the next point.
 */
using Fenvaria;
using UnityEngine;

public class Mob : MonoBehaviour
{
	private Animator animator;

	private ObjectStateMachine<Mob> machine;

	private void Awake()
	{
		animator = GetComponent<Animator>();
		machine = new ObjectStateMachine<Mob>(this);
	}

	private void Start()
	{
		machine.Enter(new IdleState());
	}

	private void Update()
	{
		// The state machine gets an "Update" event every frame.
		machine.Trigger("Update");
	}

	private class IdleState : ObjectState<Mob>
	{
		public override void OnEnter(object[] args)
		{
			instance.animator.SetFloat("Forward", 0f);
			Enter(new PatrolState());
		}

		public override void OnResume(ObjectState<Mob> prevState, object retval)
		{
			instance.animator.SetFloat("Forward", 0f);
		}
	}

	private class PatrolState : ObjectState<Mob>
	{
		/// <summary>
		/// A and B are in the parent's local space, 10 units either side along z, and they become
		/// world points only when a walk starts.
		/// </summary>
		private Vector3 A = new Vector3(0f, 0f, 10f);

		private Vector3 B = new Vector3(0f, 0f, -10f);

		public override void OnEnter(object[] args)
		{
			WalkToPartPoint("B", B);
		}

		private void WalkToPartPoint(string label, Vector3 partPoint)
		{
			// The parent's local-to-world matrix makes the patrol follow the parent's placement
			// and scale.
			Vector3 targetPoint = instance.transform.parent.localToWorldMatrix.MultiplyPoint(partPoint);
			Enter(new WalkToState(targetPoint, label));
		}

		public override void OnResume(ObjectState<Mob> prevState, object retval)
		{
			// A resume from any other kind of state leaves the patrol idle in place.
			WalkToState walkToState = prevState as WalkToState;
			if (walkToState != null) {
				if (walkToState.label == "A") {
					WalkToPartPoint("B", B);
				} else if (walkToState.label == "B") {
					WalkToPartPoint("A", A);
				}
			}
		}
	}

	private class WalkToState : ObjectState<Mob>
	{
		public readonly Vector3 targetPoint;

		public readonly string label;

		public WalkToState(Vector3 targetPoint, string label = null)
		{
			this.targetPoint = targetPoint;
			this.label = label;
		}

		public override void OnEnter(object[] args)
		{
			instance.animator.SetFloat("Forward", 1f);
			// The mob turns toward the target before it moves; OnResume starts the move once that
			// turn has exited.
			Enter(new HeadToState(targetPoint));
		}

		public override void OnResume(ObjectState<Mob> prevState, object retval)
		{
			// The duration gives a speed of 3 units per second, so a 20-unit walk lasts about 6.7
			// seconds.
			float time = (targetPoint - instance.transform.position).magnitude / 3f;
			LeanTween.move(instance.gameObject, targetPoint, time).onComplete = delegate {
				Exit(null);
			};
		}

		public override void OnExit()
		{
			instance.animator.SetFloat("Forward", 0f);
		}
	}

	private class HeadToState : ObjectState<Mob>
	{
		public readonly Vector3 targetPoint;

		public Vector3 targetForward;

		public HeadToState(Vector3 targetPoint)
		{
			this.targetPoint = targetPoint;
		}

		public override void OnEnter(object[] args)
		{
			// The direction is taken when the state is entered, so later changes in position don't
			// affect the turn.
			targetForward = (targetPoint - instance.transform.position).normalized;
			Vector3 eulerAngles = Quaternion.LookRotation(targetForward).eulerAngles;
			LeanTween.rotate(instance.gameObject, eulerAngles, 1f).setEase(LeanTweenType.easeInOutQuad).onComplete = delegate {
				Exit(null);
			};
		}
	}
}
