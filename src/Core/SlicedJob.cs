/*
 * Runs a job given as an enumerator of bool steps a little at a time, so a caller can call Advance
 * once per frame until it returns true.
 */
using System;
using System.Collections.Generic;

namespace InfoPack.Core
{
    // Spreads a long job across frames.
    public sealed class SlicedJob
    {
        private readonly IEnumerator<bool> _steps;

        public SlicedJob(IEnumerable<bool> steps)
        {
            _steps = steps.GetEnumerator();
        }

        public bool IsDone { get; private set; }

        // Runs slices until the budget is spent - checked after each step - or the
        // enumerator signals a yield point with false.
        public bool Advance(Func<bool> isSliceSpent)
        {
            while (!IsDone)
            {
                // Once the enumerator ends, IsDone stays true and later calls return at once
                // without touching it.
                if (!_steps.MoveNext())
                {
                    IsDone = true;
                    break;
                }
                // The budget is checked only after a step, so every unfinished Advance runs at
                // least one step.
                if (!_steps.Current || isSliceSpent())
                {
                    break;
                }
            }
            return IsDone;
        }
    }
}
