/*
 * Gives bounded random integers and percent-chance checks. Random wraps Next, which draws from
 * UnityEngine.Random, and both CheckProb100 overloads draw from Random(0, 100).
 */
using System;
using UnityEngine;

namespace Assets.Plugins.Common
{
    class RandomGenerator
    {
        private double _seed = 42;
        private static double _a = 16807, _c = 16807, _m = 127773;

        public RandomGenerator()
        {
        }

        public void Init(int seed)
        {
            this._seed = seed;
        }

        private float Next(float minf, float maxf)
        {
            return UnityEngine.Random.RandomRange(minf, maxf);
        }

        internal int Next(int min, int max)
        {
            return UnityEngine.Random.RandomRange(min, max);
        }

        internal int Random(int minValueInclude, int maxValueExclude)
        {
            int v = 0;
            // An empty range such as [5,5) returns the bound itself, 5, without drawing.
            if (minValueInclude == maxValueExclude)
            {
                v = minValueInclude;
            }
            else
            {
                int rand = Next(minValueInclude, maxValueExclude);
                if (rand >= maxValueExclude) rand = maxValueExclude - 1;
                v = rand;
            }

            // The check would catch the [5,5) case, where v equals the excluded bound, so that
            // case is not logged.
            if (v >= maxValueExclude || v < minValueInclude)
            {
                if (maxValueExclude != minValueInclude)
                    Debug.LogError(D.Fmt("[RANDOM] [{0},{1}) = {2}", minValueInclude, maxValueExclude, v));
            }
            return v;
        }

        internal bool CheckProb100(int prob)
        {
            // A chance at or below 0 is never true and one at or above 100 is always true, with no
            // draw.
            if (prob <= 0)
                return false;
            if (prob >= 100)
                return true;

            // With prob 30, the draws 0 to 29 out of the hundred values 0 to 99 succeed, which
            // gives 30 percent.
            return Random(0, 100) < prob;
        }

        internal bool CheckProb100(int prob, out int v)
        {
            // v stays -1 when an early return skips the draw, so callers can tell that no number
            // was drawn.
            v = -1;
            if (prob <= 0)
                return false;
            if (prob >= 100)
                return true;

            v = Random(0, 100);
            return v < prob;
        }
    }
}
