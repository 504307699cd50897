using System.Collections.Generic;

namespace FSM
{
    /// <summary>
    /// What a state gets on Enter and Leave: the state left, the state entered and the Goto argument.
    /// </summary>
    public class FSMParam<T>
    {
        public T from;
        public T to;
        public object param;
    }

    /// <summary>
    /// One state of an FSMMachine. Goto leaves this state at once and enters the next.
    /// </summary>
    public abstract class FSMState<T>
    {
        public readonly T stateType;
        internal FSMMachine<T> machine;

        protected FSMState(T stateType)
        {
            this.stateType = stateType;
        }

        protected virtual void Enter(FSMParam<T> enterParam)
        {
        }

        protected virtual void Leave(FSMParam<T> leaveParam)
        {
        }

        protected virtual void Tick(float delta)
        {
        }

        protected void Goto(T state, object param = null)
        {
            machine.Goto(state, param);
        }

        internal void DoEnter(FSMParam<T> p)
        {
            Enter(p);
        }

        internal void DoLeave(FSMParam<T> p)
        {
            Leave(p);
        }

        internal void DoTick(float delta)
        {
            Tick(delta);
        }
    }

    /// <summary>
    /// A state machine over the states added to it, one current state at a time.
    /// </summary>
    public class FSMMachine<T>
    {
        private readonly Dictionary<T, FSMState<T>> _states = new Dictionary<T, FSMState<T>>();

        public FSMState<T> Current { get; private set; }

        public void AddState(FSMState<T> state)
        {
            state.machine = this;
            _states[state.stateType] = state;
        }

        public void Goto(T state, object param = null)
        {
            var p = new FSMParam<T> { to = state, param = param };
            if (Current != null)
            {
                p.from = Current.stateType;
                Current.DoLeave(p);
            }
            Current = _states[state];
            Current.DoEnter(p);
        }

        public void Tick(float delta)
        {
            Current?.DoTick(delta);
        }
    }
}
