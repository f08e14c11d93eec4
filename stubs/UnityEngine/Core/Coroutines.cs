// Stand-in for the Unity engine: coroutines and what they can wait on (YieldInstruction, WaitForSeconds, AsyncOperation...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's WaitForFixedUpdate has no counterpart here, and coroutines resume only in the
    /// per-frame pass and the end-of-frame pass.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0) m_until = Time.realtimeSinceStartupAsDouble + waitTime;
                if (Time.realtimeSinceStartupAsDouble < m_until) return true;
                m_until = -1;
                return false;
            }
        }
        public override void Reset() { m_until = -1; }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_isDone;
        /// <summary>
        /// An operation made with this constructor never becomes done, because only the internal
        /// constructor sets m_isDone. A coroutine that yields it therefore waits until it is
        /// stopped, whereas Unity's operations finish once their work completes.
        /// </summary>
        public AsyncOperation() { }
        internal AsyncOperation(bool done) { m_isDone = done; progress = done ? 1f : 0f; }
        public bool isDone => m_isDone;
        public float progress { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;

        enum Wait { Frame, Seconds, Custom, Other, AsyncOp, EndOfFrame }
        Wait m_wait;
        int m_waitFrame;            // no resumption in the frame the wait began
        double m_until;
        object m_waitOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            m_done = true;
            m_stack.Clear();
            m_owner?.m_coroutines?.Remove(this);
        }

        /// <summary>Is the coroutine ready to go on in this phase of the frame?</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (m_done) return false;
            if (endOfFrame != (m_wait == Wait.EndOfFrame)) return false;
            if (m_wait == Wait.EndOfFrame) return true;
            if (Time.frameCount <= m_waitFrame) return false;
            switch (m_wait)
            {
                case Wait.Seconds: return Time.timeAsDouble >= m_until;
                case Wait.Custom: return !((CustomYieldInstruction)m_waitOn).keepWaiting;
                case Wait.Other: return ((Coroutine)m_waitOn).m_done;
                case Wait.AsyncOp: return ((AsyncOperation)m_waitOn).isDone;
                default: return true;
            }
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        internal void Advance()
        {
            while (!m_done)
            {
                if (m_stack.Count == 0) { Finish(); return; }
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Engine.ReportException(e); Finish(); return; }
                if (m_done) return;             // stopped from inside
                if (!moved) { m_stack.Pop(); continue; }
                object y = top.Current;
                m_waitFrame = Time.frameCount;
                m_waitOn = null;
                switch (y)
                {
                    case null: m_wait = Wait.Frame; return;
                    case WaitForSeconds w: m_wait = Wait.Seconds; m_until = Time.timeAsDouble + w.m_seconds; return;
                    case CustomYieldInstruction c:
                        if (!c.keepWaiting) { m_wait = Wait.Frame; return; }
                        m_wait = Wait.Custom; m_waitOn = c; return;
                    case Coroutine co:
                        if (co.m_done) { m_wait = Wait.Frame; return; }
                        m_wait = Wait.Other; m_waitOn = co; return;
                    case AsyncOperation op: m_wait = Wait.AsyncOp; m_waitOn = op; return;
                    case WaitForEndOfFrame _: m_wait = Wait.EndOfFrame; return;
                    case IEnumerator nested: m_stack.Push(nested); continue;
                    default: m_wait = Wait.Frame; return;
                }
            }
        }

        void Finish()
        {
            m_done = true;
            m_stack.Clear();
            m_owner?.m_coroutines?.Remove(this);
        }
    }
}
