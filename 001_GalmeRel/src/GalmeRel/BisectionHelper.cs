/*
 * Finds where a predicate stops holding, or where an increasing function reaches a target, by
 * bracketing a float range and then narrowing it. BinarySearchOpen doubles a step until the
 * predicate fails and hands that bracket to BinarySearch, which halves it. The one-start Bisection
 * walks outward from start by doubling or halving until f crosses the target, then calls the
 * ranged Bisection. The ranged Bisection samples random points in the bracket until f lands within
 * epsilon, optionally on a required side of the target. Both Bisection overloads treat f as
 * increasing, so an image above the target moves the upper bound down.
 */
using System;
using JetBrains.Annotations;

namespace GalmeRel
{
    public class BisectionHelper
    {
        public static float BinarySearchOpen([NotNull] Func<float, bool> criteria, float start, float startStep, float epsilon)
        {
            float step = startStep;
            // A step no larger than half of epsilon would not widen the range, so start is
            // returned without calling criteria.
            if (Math.Abs(step) > epsilon/2)
            {
                // Doubling keeps the bracket search logarithmic. With start 0, step 1 and criteria
                // x < 5, steps 1, 2 and 4 pass and 8 fails, so BinarySearch then runs on [0, 8].
                while (criteria(start + step))
                {
                    step *= 2;
                }
                return BinarySearch(criteria, start, start + step, epsilon);
            }

            return start;
        }

        public static float BinarySearch([NotNull] Func<float, bool> criteria, float start, float end, float epsilon)
        {
            // If the range is already within epsilon, start is returned untouched. Otherwise the
            // result is end: the nearest bound where criteria failed, or the original end if every
            // midpoint passed.
            float result = start;
            while (Math.Abs(end - start) > epsilon)
            {
                float distance = (end - start) / 2;
                float middle = start + distance;
                // Trace with [0, 8], epsilon 1 and x < 5: 4 passes (start 4), 6 fails (end 6), 5
                // fails (end 5). The width is now 1, so 5 is returned.
                if (criteria(middle))
                {
                    start = middle;
                }
                else
                {
                    end = middle;
                }
                result = end;
            }
            return result;
        }


        /// <summary>
        /// Chooses which side of target an accepted result may lie on once its image is within
        /// epsilon.
        /// </summary>
        public enum BisectionConstraint
        {
            DontCare,
            NotGreater,
            NotLess
        }

        public static float Bisection(Func<float, float> f, float target, float epsilon, float start, float end, BisectionConstraint constraint)
        {
            // Epsilon is halved here, so this search asks for twice the precision the caller
            // passed.
            epsilon = epsilon / 2;

            var rand = new Random();

            float argument;
            float lastArgument = start;

            int i = 0;

            while (true)
            {
                i++;
                // The sample is a random point in [start, end] rather than the midpoint, so
                // results and the number of calls to f vary from run to run.
                float bias = (end - start)*(float) rand.NextDouble();
                argument = start + bias;

                var image = f(argument);

                // Stops once two samples in a row fall on the same argument: the range has shrunk
                // to a point and can come no closer to the target.
                if (argument == lastArgument)
                    return argument;

                lastArgument = argument;

                var diff = image - target;

                if (Math.Abs(diff) < epsilon)
                {
                    if (constraint == BisectionConstraint.DontCare) break;
                    // Inside the tolerance, NotGreater keeps narrowing from above until an image
                    // at or below target is found. NotLess keeps narrowing from below until one at
                    // or above it is found. DontCare takes the first.
                    if (constraint == BisectionConstraint.NotGreater)
                    {
                        if (image > target)
                        {
                            end = argument;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (constraint == BisectionConstraint.NotLess)
                    {
                        if (image < target)
                        {
                            start = argument;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else if (diff > 0)
                {
                    // f is treated as increasing: an image above target means the answer lies left
                    // of argument.
                    end = argument;
                }
                else
                {
                    start = argument;
                }
            }

            return argument;
        }

        public static float Bisection([NotNull] Func<float, float> f, float target, float epsilon, float start = 1, BisectionConstraint constraint = BisectionConstraint.DontCare)
        {
            float init = f(start);
            if(Math.Abs(init - target) <= epsilon)
                return start;

            // A start of zero would stay zero under doubling and halving, so it is moved off by
            // epsilon.
            if (Math.Abs(start - 0) < epsilon)
                start += epsilon;

            float x;
            float lastX = start;
            float lastFX = init;

            // what records whether f(start) is below target. The walk doubles a positive x to
            // climb and halves it to descend for as long as f stays on that side.
            bool what = target > init;

            if (what)
                x = start*2;
            else
            {
                x = start/2;
            }

            int i = 0;

            while (true) //пока "что" не изменится
            {
                i++;
                float fx = f(x);

                bool withWhat = fx < target; //меньше целевой


                // When fx crosses the target, the loop ends with lastX and x bracketing it. what
                // still describes lastFX here, because it is only updated after this check.
                if (withWhat != what) //"что" изменилось значит сузили окно
                    break;

                float diff = Math.Abs(fx - lastFX);
                what = withWhat;
                lastFX = fx;
                lastX = x;

                if (what)
                {
                    if (x > 0)
                    {
                        x *= 2;
                    }
                    else
                    {
                        x /= 2;
                        // Halving moves a negative x toward zero. Once f changes by less than
                        // epsilon between steps, x jumps to the mirrored positive value and keeps
                        // going.
                        if (diff < epsilon)
                        {
                            x = -x;   //не растет
                        }
                    }
                }
                else
                {
                    if (x > 0)
                    {
                        // The same halving and sign jump apply to a positive x while f is above
                        // target.
                        x /= 2;
                        if (diff < epsilon)
                        {
                            x = -x;   //не растет
                        }
                    }
                    else
                    {
                        x *= 2;
                    }

                }
            }

            if (Math.Abs(lastFX - target) <= epsilon)
            {
                return lastX;
            }
            // Trace with f(x) = x, target 10 and start 1: x goes 2, 4, 8, 16. At 16 the image
            // crosses the target, so the ranged search runs on [8, 16].
            if (what)
                return Bisection(f, target, epsilon, lastX, x, constraint);
            //бинарка

            return Bisection(f, target, epsilon, x, lastX, constraint);

        }
    }
}
