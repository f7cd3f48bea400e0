// Stand-in for the host engine's SDK (BelveNex.Plugins.Runtime): the bases of condition and loop steps.
namespace BelveNex.Plugins.Runtime
{
    public abstract class ConditionalActivityRuntime : ActivityRuntime
    {
        /// <summary>The branch taken by the last run: true runs the condition's body.</summary>
        public bool ConditionResult { get; private set; }

        protected abstract bool Evaluate(EvaluateArgs args);

        protected override void ExecuteStep(ExecuteArgs args)
        {
            ConditionResult = Evaluate(new EvaluateArgs(args.Binder, args.Parameters));
        }
    }

    public abstract class LoopingActivityRuntime : ActivityRuntime
    {
        /// <summary>Set by the host: runs the loop body's steps once per iteration.</summary>
        public System.Action IterationBody { get; set; }

        protected abstract void Reset(LoopArgs args);

        protected abstract bool MoveNext(LoopState state);

        protected abstract void ExecuteIteration(LoopState state);

        protected override void ExecuteStep(ExecuteArgs args)
        {
            var loopArgs = new LoopArgs(args.Binder);
            Reset(loopArgs);
            var state = new LoopState(args.Binder, loopArgs.LoopParameter);
            while (MoveNext(state))
            {
                ExecuteIteration(state);
                IterationBody?.Invoke();
            }
        }
    }
}
