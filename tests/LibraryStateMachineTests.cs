/*
 * Checks ObjectStateMachine's stack of states over a shared List<string>, into which S logs every
 * callback. A state can push another with Enter, pop itself with a return value via Exit, or
 * replace itself with GoTo. The tests trace suspend and resume order, and show that a state off
 * the stack cannot push. They also cover a state that exits inside OnEnter, and triggers passing
 * down the stack until one is taken.
 */
using System;
using System.Collections.Generic;
using Fenvaria;
using Xunit;

public class LibraryStateMachineTests : EngineTest
{
    // Logs every callback into the machine's instance, a list of strings.
    class S : ObjectState<List<string>>
    {
        readonly string _n;
        public Action<S> onEnter;
        /// <summary>
        /// The default returns false, so triggers fall through to the states below.
        /// </summary>
        public Func<string, bool> onTrigger = t => false;

        public S(string n) { _n = n; }
        public override string ToString() { return _n; }

        /// <summary>
        /// Arguments are joined with commas, so an entry with none ends in a space, as in "a enter
        /// ".
        /// </summary>
        public override void OnEnter(params object[] args) { instance.Add(_n + " enter " + string.Join(",", args)); onEnter?.Invoke(this); }
        public override void OnExit() { instance.Add(_n + " exit"); }
        public override void OnSuspend(ObjectState<List<string>> next) { instance.Add(_n + " suspend " + next); }
        public override void OnResume(ObjectState<List<string>> prev, object retval) { instance.Add(_n + " resume " + prev + " " + retval); }
        public override bool OnTrigger(string trigger, params object[] args) { instance.Add(_n + " " + trigger); return onTrigger(trigger); }

        /// <summary>
        /// These let the test call Enter, Exit and GoTo as the state itself.
        /// </summary>
        public void DoEnter(S s, params object[] args) { Enter(s, args); }
        public void DoExit(object retval = null) { Exit(retval); }
        public void DoGoTo(S s) { GoTo(s); }
    }

    [Fact]
    public void StatesStackSuspendResumeAndReplace()
    {
        var log = new List<string>();
        var machine = new ObjectStateMachine<List<string>>(log);
        S a = new S("a"), b = new S("b"), c = new S("c"), d = new S("d"), e = new S("e");
        machine.Enter(a);
        a.DoEnter(b, 1);
        b.DoEnter(c);
        // b's exit first exits c above it, then b. It then resumes a with b as the previous state
        // and 42 as the value.
        b.DoExit(42);
        Assert.Equal(new[] { "a enter ", "a suspend b", "b enter 1", "b suspend c", "c enter ", "c exit", "b exit", "a resume b 42" }, log);

        log.Clear();
        a.DoEnter(d);
        // GoTo exits d and enters e in its place without resuming a, which stays suspended under
        // e.
        d.DoGoTo(e);
        b.DoEnter(c); // b left the stack: nothing happens
        Assert.Equal(new[] { "a suspend d", "d enter ", "d exit", "e enter " }, log);
        Assert.Same(e, machine.currentState);

        log.Clear();
        var bounce = new S("bounce") { onEnter = s => s.DoExit("early") };
        // bounce exits from inside its own OnEnter. Its exit still follows its enter, and e
        // resumes with "early".
        e.DoEnter(bounce);
        Assert.Equal(new[] { "e suspend bounce", "bounce enter ", "bounce exit", "e resume bounce early" }, log);
    }

    [Fact]
    public void TriggersFallThroughUntilAStateTakesThem()
    {
        var log = new List<string>();
        var machine = new ObjectStateMachine<List<string>>(log);
        var bottom = new S("bottom") { onTrigger = t => true };
        var middle = new S("middle") { onTrigger = t => t == "jump" };
        var top = new S("top");
        machine.Enter(bottom);
        machine.Enter(middle);
        machine.Enter(top);
        log.Clear();
        // jump reaches top, then middle, which takes it. duck passes top and middle and is taken
        // by bottom.
        machine.Trigger("jump");
        machine.Trigger("duck");
        Assert.Equal(new[] { "top jump", "middle jump", "top duck", "middle duck", "bottom duck" }, log);

        log.Clear();
        // top pops itself and middle from inside its handler. The trigger then reaches bottom only
        // after bottom has resumed.
        top.onTrigger = t => { top.DoExit(); middle.DoExit(); return false; }; // states that left are skipped
        machine.Trigger("go");
        Assert.Equal(new[] { "top go", "top exit", "middle resume top ", "middle exit", "bottom resume middle ", "bottom go" }, log);
    }
}
