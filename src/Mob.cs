using Fenvaria;
using UnityEngine;

public class Mob : MonoBehaviour
{
	private Animator animator;

	private ObjectStateMachine<Mob> machine;

	private void Awake()
	{
		this.animator = base.GetComponent<Animator>();
		this.machine = new ObjectStateMachine<Mob>(this);
	}

	private void Start()
	{
		this.machine.Enter(new Mob.IdleState(), new object[]{ });
	}

	private void Update()
	{
		this.machine.Trigger("Update", new object[]{ });
	}

	/// <summary>
	/// Entering Idle immediately pushes Patrol, so the mob never rests in Idle unless Patrol exits
	/// back to it.
	/// </summary>
	private class IdleState : ObjectState<Mob>
	{
		public override void OnEnter(object[] args)
		{
			this.instance.animator.SetFloat("Forward", 0f);
			base.Enter(new Mob.PatrolState(), new object[]{ });
		}

		public override void OnResume(ObjectState<Mob> prevState, object retval)
		{
			this.instance.animator.SetFloat("Forward", 0f);
		}
	}

	private class PatrolState : ObjectState<Mob>
	{
		private Vector3 A = new Vector3(0f, 0f, 10f);

		private Vector3 B = new Vector3(0f, 0f, -10f);

		public override void OnEnter(object[] args)
		{
			this.WalkToPartPoint("B", this.B);
		}

		/// <summary>
		/// Patrol points are in the parent's local space, so a mob needs a parent transform and
		/// follows it when it moves.
		/// </summary>
		private void WalkToPartPoint(string label, Vector3 partPoint)
		{
			Vector3 targetPoint = this.instance.transform.parent.localToWorldMatrix.MultiplyPoint(partPoint);
			base.Enter(new Mob.WalkToState(targetPoint, label), new object[]{ });
		}

		/// <summary>
		/// Alternates between A and B when a walk returns; any other label, or a non-walk state,
		/// stops the patrol.
		/// </summary>
		public override void OnResume(ObjectState<Mob> prevState, object retval)
		{
			Mob.WalkToState walkToState = prevState as Mob.WalkToState;
			if (walkToState != null) {
				if (walkToState.label == "A") {
					this.WalkToPartPoint("B", this.B);
				} else if (walkToState.label == "B") {
					this.WalkToPartPoint("A", this.A);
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
			this.instance.animator.SetFloat("Forward", 1f);
			base.Enter(new Mob.HeadToState(this.targetPoint), new object[]{ });
		}

		/// <summary>
		/// Runs after HeadTo finishes turning; the move lasts distance / 3 seconds, e.g. 20 units
		/// takes about 6.7 s.
		/// </summary>
		public override void OnResume(ObjectState<Mob> prevState, object retval)
		{
			float magnitude = (this.targetPoint - this.instance.transform.position).magnitude;
			float time = magnitude / 3f;
			LTDescr lTDescr = LeanTween.move(this.instance.gameObject, this.targetPoint, time);
			lTDescr.onComplete = delegate {
				this.Exit(null);
			};
		}

		public override void OnExit()
		{
			this.instance.animator.SetFloat("Forward", 0f);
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

		/// <summary>
		/// Zero distance to the target gives a zero forward vector and no usable look rotation.
		/// </summary>
		public override void OnEnter(object[] args)
		{
			this.targetForward = (this.targetPoint - this.instance.transform.position).normalized;
			Quaternion quaternion = Quaternion.LookRotation(this.targetForward);
			Vector3 eulerAngles = quaternion.eulerAngles;
			LTDescr lTDescr = LeanTween.rotate(this.instance.gameObject, eulerAngles, 1f).setEase(LeanTweenType.easeInOutQuad);
			lTDescr.onComplete = delegate {
				this.Exit(null);
			};
		}
	}
}
