/*
 * Implements a small behaviour tree. Each Behaviour advances through Tick, which runs OnInitialize
 * on the first tick, stores the result of Update and calls OnTerminate once that result is no
 * longer RUNNING. BehaviourTree keeps one flat list of active nodes and ticks each of them once
 * per pass. A node that finishes is stopped: its observer is notified, the node is reset and it is
 * queued for removal after the pass. Selector and Sequence never tick their children; they start
 * them on the shared tree with a completion callback, while decorators tick their single child
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Node base class to build behaviours.
    /// </summary>
    public abstract class Behaviour
    {
        /// <summary>
        /// Called by BehaviourTree.Stop with a node's final state, just before that node is reset.
        /// </summary>
        public delegate void BehaviourObserver(BehaviourState state);

        /// <summary>
        /// INVALID marks a node that has not started or was reset; Tick uses it to decide when to
        /// run OnInitialize.
        /// </summary>
        public enum BehaviourState
        {
            INVALID,
            SUCCESS,
            FAILURE,
            RUNNING,
            SUSPENDED
        }

        /// <summary>
        /// Among the shown types only Leaf constructors set this; composites and decorators leave
        /// it null.
        /// </summary>
        protected Animal _animal;

        public BehaviourState State
        {
            get;
            set;
        }

        /// <summary>
        /// Completion callback installed by BehaviourTree.Start; Selector and Sequence use it to
        /// learn when a child they started has finished.
        /// </summary>
        public BehaviourObserver Observer
        {
            get;
            set;
        }

        public Behaviour()
        {
            State = BehaviourState.INVALID;
        }

        /// <summary>
        /// OnInitialize runs only while State is INVALID, so it runs again only after Reset.
        /// OnTerminate runs on every tick whose result is not RUNNING, not just once.
        /// </summary>
        public virtual BehaviourState Tick()
        {
            if (State == BehaviourState.INVALID)
            {
                OnInitialize();
            }

            State = Update();

            if (State != BehaviourState.RUNNING)
            {
                OnTerminate(State);
            }

            return State;
        }

        /// <summary>
        /// Returning to INVALID makes the next Tick call OnInitialize again; BehaviourTree.Stop
        /// relies on this so a finished node can be started anew.
        /// </summary>
        public virtual void Reset()
        {
            State = BehaviourState.INVALID;
        }

        public virtual void OnInitialize() {}
        public virtual void OnTerminate(BehaviourState state) {}

        public abstract BehaviourState Update();
    }

    /// <summary>
    /// Test behaviour class.
    /// </summary>
    public class BehaviourMock : Behaviour
    {
        /// <summary>
        /// Call counters and the last terminate state are recorded for tests; Update returns
        /// _returnState, which the constructor sets to RUNNING.
        /// </summary>
        private int _initCalled;
        private int _terminateCalled;
        private int _updateCalled;
        private BehaviourState _returnState;
        private BehaviourState _terminateState;

        public BehaviourMock()
        {
            _returnState = BehaviourState.RUNNING;
            _terminateState = BehaviourState.INVALID;
        }

        public override void OnInitialize()
        {
            _initCalled++;
        }

        public override void OnTerminate(BehaviourState state)
        {
            _terminateCalled++;
            _terminateState = state;
        }

        public override BehaviourState Update()
        {
            _updateCalled++;
            return _returnState;
        }
    }

    /// <summary>
    /// Main class representing a singular behaviour tree with its own behaviours.
    /// </summary>
    public class BehaviourTree
    {
        /// <summary>
        /// Active nodes for each pass; nodes started during a pass are appended here, and
        /// RemoveBehaviours replaces the list rather than editing it.
        /// </summary>
        protected List<Behaviour> _behaviours;
        private Behaviour _currentBehaviour;
        /// <summary>
        /// Nodes finished during the current pass. Removing them at once would shift indices under
        /// the loop in Tick, so removal waits until the pass ends.
        /// </summary>
        private List<Behaviour> _behavioursToRemove;
        /// <summary>
        /// Holds, at matching indices, each node ticked in the last pass and its state right after
        /// its tick; both lists are cleared at the start of every Tick.
        /// </summary>
        private List<Behaviour> _processedBehaviours;
        private List<Behaviour.BehaviourState> _processedBehaviourStates;

        public BehaviourTree()
        {
            _behaviours = new List<Behaviour>();
            _behavioursToRemove = new List<Behaviour>();
            _processedBehaviours = new List<Behaviour>();
            _processedBehaviourStates = new List<Behaviour.BehaviourState>();
        }

        public List<Behaviour> ProcessedBehaviours
        {
            get{ return _processedBehaviours; }
        }

        public List<Behaviour.BehaviourState> ProcessedBehaviourStates
        {
            get { return _processedBehaviourStates; }
        }

        /// <summary>
        /// A null observer leaves any observer already on the node. When called during Tick, the
        /// node is ticked later in the same pass because the loop rereads Count.
        /// </summary>
        public void Start(Behaviour bh, Behaviour.BehaviourObserver observer = null)
        {
            _behaviours.Add(bh);
            if (observer != null)
            {
                bh.Observer = observer;
            }
        }

        /// <summary>
        /// The order matters: the observer sees the final state before Reset sets INVALID, which is
        /// how Selector and Sequence read a child's result in their callback. The node stays in the
        /// list until RemoveBehaviours runs.
        /// </summary>
        public void Stop(Behaviour bh, Behaviour.BehaviourState result)
        {
            bh.State = result;
            if (bh.Observer != null)
            {
                bh.Observer(result);
            }
            bh.Reset();
            _behavioursToRemove.Add(bh);
        }

        public void RemoveBehaviours()
        {
            // Drops every occurrence of each queued node; a queued node that is no longer in the
            // list causes no error.
            _behaviours = _behaviours.Where(x => _behavioursToRemove.Contains(x) == false).ToList();
            _behavioursToRemove.Clear();
        }

        /// <summary>
        /// Example: a Sequence ticked first starts child A in OnInitialize, and A is appended and
        /// ticked in the same loop. If A succeeds, its Stop calls the Sequence callback, which
        /// appends child B, and B is also ticked before the pass ends.
        /// </summary>
        public void Tick()
        {
            _processedBehaviours.Clear();
            _processedBehaviourStates.Clear();
            for (int i = 0; i < _behaviours.Count; i++)
            {
                _currentBehaviour = _behaviours[i];
                _currentBehaviour.Tick();
                _processedBehaviours.Add(_currentBehaviour);
                _processedBehaviourStates.Add(_currentBehaviour.State);
                // Behaviour.Tick has already called OnTerminate; Stop adds the observer call, the
                // reset and the queueing.
                if (_currentBehaviour.State != Behaviour.BehaviourState.RUNNING)
                {
                    Stop(_currentBehaviour, _currentBehaviour.State);
                }
            }
            RemoveBehaviours();
        }

        public bool IsEmpty()
        {
            return _behaviours.Count == 0;
        }

        public override string ToString()
        {
            return _currentBehaviour.ToString();
        }
    }

    /// <summary>
    /// Building block which has 2 or more child behaviours.
    /// </summary>
    public abstract class Composite : Behaviour
    {
        /// <summary>
        /// Selector and Sequence visit these by index starting at 0, so at least one child must be
        /// added before the first tick.
        /// </summary>
        protected List<Behaviour> _children;

        public Composite()
        {
            _children = new List<Behaviour>();
        }

        public void Add(Behaviour child)
        {
            _children.Add(child);
        }
    }

    /// <summary>
    /// Building block which modifies the behaviour of a single child.
    /// </summary>
    public abstract class Decorator : Behaviour
    {
        protected Behaviour _child;

        public Decorator(Behaviour child)
        {
            _child = child;
        }

        /// <summary>
        /// Resets the child as well, so a reused decorator reinitializes it on its next tick.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _child.Reset();
        }
    }

    /// <summary>
    /// Decorator behaviour which inverts a single child's behaviour.
    /// </summary>
    public class Inverter : Decorator
    {
        public Inverter(Behaviour child) : base(child){}
        /// <summary>
        /// Ticks the child directly rather than through the tree. SUCCESS and FAILURE swap;
        /// RUNNING, SUSPENDED and INVALID pass through unchanged.
        /// </summary>
        public override Behaviour.BehaviourState Update()
        {
            Behaviour.BehaviourState childStatus = _child.Tick();

            switch (childStatus)
            {
                case Behaviour.BehaviourState.FAILURE:
                    return Behaviour.BehaviourState.SUCCESS;
                case Behaviour.BehaviourState.SUCCESS:
                    return Behaviour.BehaviourState.FAILURE;
                default:
                    return childStatus;
            }
        }
    }

    /// <summary>
    /// Decorator behaviour which limits how often child behaviour can be updated.
    /// </summary>
    public class Scheduler : Decorator
    {
        /// <summary>
        /// Holds the seconds between condition checks, the time gathered toward that interval, and
        /// the conditions checked when it elapses.
        /// </summary>
        private float _timeToUpdate;
        private float _currentTime;
        private Behaviour[] _conditions;

        public Scheduler(Leaf child, float time, params Behaviour[] conditions) : base(child)
        {
            _timeToUpdate = time;
            _conditions = conditions;
        }

        /// <summary>
        /// Conditions are ticked only when the gathered time reaches the interval; otherwise, or
        /// when none fails, the child is ticked on every call. Example: with time 1 and frames of
        /// 0.4 s, the checks run on the third call (1.2 ≥ 1) and the timer restarts at 0.
        /// </summary>
        public override Behaviour.BehaviourState Update()
        {
            _currentTime += YTime.RealDt;
            if (_currentTime >= _timeToUpdate)
            {
                _currentTime = 0f;
                for (int i = 0; i < _conditions.Length; i++)
                {
                    Behaviour.BehaviourState conditionState = _conditions[i].Tick();
                    // A finished condition is reset so its next check starts with OnInitialize;
                    // one still RUNNING keeps its state and does not count as a failure.
                    if (conditionState != Behaviour.BehaviourState.RUNNING)
                    {
                        _conditions[i].Reset();
                    }
                    // The first failing condition ends the update; the child and any later
                    // conditions are not ticked.
                    if (conditionState == Behaviour.BehaviourState.FAILURE)
                    {
                        return Behaviour.BehaviourState.FAILURE;
                    }
                }
            }
            return _child.Tick();
        }
    }

    /// <summary>
    /// A tree node which performs an action/function or a test.
    /// </summary>
    public abstract class Leaf : Behaviour
    {
        /// <summary>
        /// Counts Update calls since the last initialization. It is 0 during the first Update
        /// because it is incremented afterwards; as a ushort it wraps to 0 after 65535 in an
        /// unchecked context.
        /// </summary>
        protected ushort _currentTick;

        public Leaf(Animal animal)
        {
            _animal = animal;
        }

        public override void OnInitialize()
        {
            _currentTick = 0;
        }

        /// <summary>
        /// Follows the same sequence as Behaviour.Tick, adding the counter increment after Update.
        /// </summary>
        public override Behaviour.BehaviourState Tick()
        {
            if (State == Behaviour.BehaviourState.INVALID)
            {
                OnInitialize();
            }

            State = Update();
            _currentTick++;

            if (State != Behaviour.BehaviourState.RUNNING)
            {
                OnTerminate(State);
            }

            return State;
        }

        public override void Reset()
        {
            base.Reset();
            _currentTick = 0;
        }
    }

    /// <summary>
    /// Building block which selects and performs one of its children behaviours
    /// based on certain conditions.
    /// </summary>
    public class Selector : Composite
    {
        /// <summary>
        /// _current is the child now running on the tree and _index its position in _children.
        /// </summary>
        protected BehaviourTree _behaviourTree;
        protected Behaviour _current;
        private int _index;

        public Selector(BehaviourTree behaviourTree)
        {
            _behaviourTree = behaviourTree;
        }

        /// <summary>
        /// Starts the first child on the tree instead of ticking it; the Selector's result comes
        /// only from the Stop calls made in OnChildComplete.
        /// </summary>
        public override void OnInitialize()
        {
            _index = 0;
            _current = _children[_index];
            _behaviourTree.Start(_current, OnChildComplete);
        }

        /// <summary>
        /// Stop set _current.State to the child's result just before this call. Example: with
        /// children A and B, A fails so B starts; B fails, _index becomes 2, which equals Count,
        /// and the Selector stops with FAILURE.
        /// </summary>
        private void OnChildComplete(Behaviour.BehaviourState state)
        {
            if (_current.State == Behaviour.BehaviourState.SUCCESS)
            {
                _behaviourTree.Stop(this, Behaviour.BehaviourState.SUCCESS);
                return;
            }
            if (_current.State == Behaviour.BehaviourState.FAILURE)
            {
                _index++;
                if (_index == _children.Count)
                {
                    _behaviourTree.Stop(this, Behaviour.BehaviourState.FAILURE);
                }
                else
                {
                    _current = _children[_index];
                    _behaviourTree.Start(_current, OnChildComplete);
                }
            }
        }

        /// <summary>
        /// Always returns RUNNING, so the tree never stops a Selector by itself; only
        /// OnChildComplete does.
        /// </summary>
        public override Behaviour.BehaviourState Update()
        {
            return Behaviour.BehaviourState.RUNNING;
        }
    }

    /// <summary>
    /// Building block which performs its children behaviours sequentially,
    /// until all behaviours were performed.
    /// </summary>
    public class Sequence : Composite
    {
        protected BehaviourTree _behaviourTree;
        protected Behaviour _current;
        private int _index;

        public Sequence(BehaviourTree behaviourTree)
        {
            _behaviourTree = behaviourTree;
        }

        public override void OnInitialize()
        {
            _index = 0;
            _current = _children[_index];
            _behaviourTree.Start(_current, OnChildComplete);
        }

        /// <summary>
        /// Mirrors the Selector rule. FAILURE stops the Sequence at once and SUCCESS moves on; with
        /// three children all succeeding, it stops with SUCCESS when _index reaches 3.
        /// </summary>
        private void OnChildComplete(Behaviour.BehaviourState state)
        {
            if (_current.State == Behaviour.BehaviourState.FAILURE)
            {
                _behaviourTree.Stop(this, Behaviour.BehaviourState.FAILURE);
                return;
            }
            if (_current.State == Behaviour.BehaviourState.SUCCESS)
            {
                _index++;
                if (_index == _children.Count)
                {
                    _behaviourTree.Stop(this, Behaviour.BehaviourState.SUCCESS);
                }
                else
                {
                    _current = _children[_index];
                    _behaviourTree.Start(_current, OnChildComplete);
                }
            }
        }

        public override Behaviour.BehaviourState Update()
        {
            return Behaviour.BehaviourState.RUNNING;
        }
    }

    /// <summary>
    /// Stores the waypoints and the index of the one being headed for; the index may step past the
    /// end, which IsInTheEnd reports.
    /// </summary>
    public class PathToFollow
    {
        public int _currentBreadId;

        public List<Vector3> _breads;

        public PathToFollow()
        {
            _currentBreadId = 0;
            _breads = new List<Vector3>();
        }

        public void ToNextBread()
        {
            _currentBreadId += 1;
        }

        public Vector3 NextBread
        {
            get
            {
                // Clamped to the last waypoint, so near the end it returns the same point as
                // CurrentBread. Example: with 4 waypoints and index 3, the index is Min(4, 3) = 3.
                return _breads[Mathf.Min(_currentBreadId + 1, _breads.Count - 1)];
            }
        }

        public Vector3 CurrentBread
        {
            get
            {
                // Not clamped, so callers check IsInTheEnd first; an index at or past Count
                // throws.
                return _breads[_currentBreadId];
            }
        }

        public bool IsInTheEnd()
        {
            if (_breads == null)
            {
                return true;
            }
            // An empty list counts as finished, because index 0 is not below Count 0.
            return _currentBreadId >= _breads.Count || _currentBreadId < 0;
        }

        /// <summary>
        /// Finds the nearest waypoint by squared distance, which keeps the same ordering without
        /// square roots, then heads for the one after it. Example: if the nearest is index 2, the
        /// index becomes 3; if it is index 0, the index is left unchanged.
        /// </summary>
        public void UpdateToPosition(Vector3 position)
        {
            float minDistance = float.MaxValue;
            int closestBreadId = int.MaxValue;
            for (int i = 0; i < _breads.Count; ++i)
            {
                float distance = Vector3.SqrMagnitude(position - _breads[i]);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestBreadId = i;
                }
            }

            // With an empty list closestBreadId stays int.MaxValue; adding 1 wraps to a negative
            // index in an unchecked context, and IsInTheEnd treats that as finished.
            if(closestBreadId > 0)
            {
                _currentBreadId = closestBreadId + 1;
            }
        }
    }
}
