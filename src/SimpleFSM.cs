/*
 * A base class for state machines in which each state owns a list of jobs. Assigning state first
 * exits the old state, killing and clearing its non-null jobs, then enters the new one. Subclasses
 * must override EnterState, since the base version only logs a warning.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleFSM : MonoBehaviour {

	public class State
	{
		public List<Job> jobs;

        public State(string name)
		{
			this.name = name;
			jobs = new List<Job>();
		}

		public string name { get; private set; }
		public void AddJob(Job job) { jobs.Add(job); }
		public void ClearJobs()
		{
			foreach(Job job in jobs) {
				if (job != null) {
					job.Kill ();
				}
			}

			jobs.Clear();
		}
	}

	public State _state;
	public State state {
        get { return _state; }
        set
		{
			// Exit runs before the field changes, so it sees the old state. Reassigning the same
			// state still kills its jobs. Writing _state directly skips both hooks.
			ExitState(_state);
            _state = value;
			EnterState(_state);
        } 
    }
    
	protected virtual void Awake() {}

    protected virtual void Start() {}

    protected virtual void EnterState(State stateEntered) {
		Debug.LogWarning("WARNING: SimpleFSM EnterState base implementation shouldn't be called");
	}

	protected virtual void ExitState(State stateExited) {
		if (stateExited != null) {
			stateExited.ClearJobs();
		}
	}

    protected virtual void Update() {}

    protected virtual void LateUpdate() {}
}
