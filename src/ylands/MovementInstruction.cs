/*
 * Turns a text command over stored camera views into a list of timed movement instructions.
 * ParseCommand reads segments made of a start and an end view number with optional flags, adds a
 * hold for a delay, and validates. It then builds either straight segments through each stored
 * view between the two, or segments along a sampled Bezier path. Views are indexed from 1, and an
 * entry whose position is zero counts as not stored and is skipped. The static direction flag, set
 * per segment, steers NextViewId and FindFirstValidView, so it must be set before the builders
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ylands
{
    public abstract class MovementInstruction
    {
        /// <summary>
        /// Seconds elapsed in this instruction, advanced by the subclasses' Update.
        /// </summary>
        protected float Time;

        /// <summary>
        /// Shared walking direction for the view helpers: true steps up through view numbers, false
        /// steps down.
        /// </summary>
        private static bool s_increasingViewId = false;
        public abstract void Start();

        public abstract float Update(float deltaTime, out Vector3 position, out Quaternion rotation);

        /// <summary>
        /// Parses command
        /// #from [#to] [-s] speed [speed] [-d] delay [-b]
        /// </summary>
        public static List<MovementInstruction> ParseCommand(string[] bits, Tuple<Vector3,Quaternion>[] views, out bool parsedWithNoErrors, out string errorMessage)
        {
            parsedWithNoErrors = true;
            errorMessage = string.Empty;
            List<MovementInstruction> results = new List<MovementInstruction>();

            float startSpeed = 5.0f;
            float endSpeed = 5.0f;

            bool linear = true;
            float delay = 0.0f;

            try
            {
                int index = 0;
                while (bits.Length > index)
                {
                    // Each segment starts from defaults: speed 5 at both ends, no delay and
                    // straight lines.
                    startSpeed = 5.0f;
                    endSpeed = 5.0f;
                    delay = 0.0f;
                    linear = true;

                    // A token that is not a number where a segment should start is skipped.
                    if (int.TryParse(bits[index++], out int a))
                    {
                        // A start view with nothing after it ends parsing with an error and
                        // returns the segments built so far.
                        if (bits.Length == index)
                        {
                            parsedWithNoErrors = false;
                            errorMessage = "Second View # is missing.";
                            return results;
                        }
                        
                        if (int.TryParse(bits[index++], out int b))
                        {
                            // With no tokens after the end view, the speed is 15. With further
                            // tokens, the defaults of 5 stay unless -s changes them. Example: '1 3
                            // 4 5' moves from 1 to 3 at 5, then from 4 to 5 at 15.
                            if (bits.Length > index)
                            {
                                // Consumes flags until a token without a leading dash, which
                                // starts the next segment. Unknown flags are consumed and ignored.
                                while (bits.Length > index && bits[index].StartsWith("-"))
                                switch (bits[index++])
                                {
                                    case "-d":
                                        // A delay that fails to parse comes out as 0 and adds no
                                        // hold.
                                        float.TryParse(bits[index++], out delay);
                                        break;

                                    case "-s":
                                        float.TryParse(bits[index++], out startSpeed);
                                        // '-s 10 20' gives a start of 10 and an end of 20. '-s 10'
                                        // followed by a non-number or by nothing gives a start of
                                        // 0 and an end of 10, accelerating from rest.
                                        if (bits.Length > index)
                                        {
                                            if (!float.TryParse(bits[index], out endSpeed))
                                            {
                                                endSpeed = startSpeed;
                                                startSpeed = 0;
                                            }
                                            else
                                            {
                                                index++;
                                            }
                                        }
                                        else
                                        {
                                            endSpeed = startSpeed;
                                            startSpeed = 0;
                                        }

                                        break;

                                    case "-b":
                                        linear = false;
                                        break;
                                }
                            }
                            else
                            {
                                startSpeed = endSpeed = 15.0f;
                            }
                        }
                        else
                        {
                            // An end token that is not a number leaves b at 0, which
                            // CheckForErrors then reports.
                            startSpeed = endSpeed = 15.0f;
                        }

                        // Direction is fixed here, before the builders walk the views.
                        s_increasingViewId = b >= a;

                        if (delay > 0.0f)
                        {
                            // A positive delay adds an instruction, built from view a's position
                            // and rotation, ahead of the move.
                            results.Add(new DelayMoveInstruction(delay, views[a].first, views[a].second));
                        }

                        // Only the first error message is kept, and later segments are still
                        // parsed and built.
                        if (parsedWithNoErrors && !CheckForErrors(a, b, startSpeed, endSpeed, views, out errorMessage))
                        {
                            parsedWithNoErrors = false;
                        }

                        if (linear)
                        {
                            results.AddRange(CreateLineSegments(a, b, startSpeed, endSpeed, views));
                        }
                        else
                        {
                            results.AddRange(CreateBezierApproximation(a, b, startSpeed, endSpeed, views));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an index outside the views array, discards all segments.
                // Its message is reported only if no earlier error was recorded.
                Debug.LogError(ex);
                if (parsedWithNoErrors)
                    errorMessage = ex.Message;
                parsedWithNoErrors = false;
                return new List<MovementInstruction>();
            }
            

            return results;
        }

        /// <summary>
        /// Accepts view numbers 1 to 9 and speeds 0 to 1000. When both ends are bad, the start is
        /// the one named in the message.
        /// </summary>
        private static bool CheckForErrors(int startViewId, int endViewId, float startSpeed, float endSpeed, Tuple<Vector3, Quaternion>[] views, out string errorMessage)
        {
            if (startViewId < 1 || startViewId > 9 || endViewId < 1 || endViewId > 9)
            {
                int problematicViewId = -1;
                if (startViewId < 1 || startViewId > 9)
                {
                    problematicViewId = startViewId;
                }
                else
                {
                    problematicViewId = endViewId;
                }
                
                errorMessage = $"Wrong view #{problematicViewId}. View # are 1-9";
                return false;
            }

            // Requires every view from start to end to be stored. When start exceeds end, the loop
            // body never runs.
            for (int i = startViewId; i <= endViewId; ++i)
            {
                if (views[i].first == Vector3.zero )
                {
                    errorMessage = $"View #{i} was not stored.";
                    return false;
                }
            }
            
            if (startSpeed < 0 || endSpeed < 0 || startSpeed > 1000 || endSpeed > 1000)
            {
                float problematicSpeed;
                if (startSpeed < 0 || startSpeed > 1000)
                {
                    problematicSpeed = startSpeed;
                }
                else
                {
                    problematicSpeed = endSpeed;
                }
                errorMessage = $"Wrong camera speed {problematicSpeed}. It must be between 0 and 1000.";
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        private static IEnumerable<MovementInstruction> CreateBezierApproximation(int startViewId, int endViewId, float startSpeed, float endSpeed, Tuple<Vector3, Quaternion>[] views)
        {
            BezierPath path = new BezierPath();

            //collect <0,9> control points
            var points = new List<Tuple<Vector3, Quaternion>>();
            // Collects the valid views from the start in the walking direction until one passes
            // the end view or none are left.
            int viewId = startViewId;
            var currentView = FindFirstValidView(startViewId, out viewId, views);
            do
            {
                points.Add(currentView);
                
                //find next view
                currentView = FindFirstValidView(NextViewId(viewId), out viewId, views);
                
                if (s_increasingViewId && viewId > endViewId)
                    break;
                else if(!s_increasingViewId && viewId < endViewId)
                    break;
            } while (viewId >= 0);
            
            path.Interpolate(points, 1.0f);
            var newViews = path.GetDrawingPoints1();

            // The sampled points are shifted up by one and slot 0 is left unused, because
            // FindFirstValidView never accepts index 0.
            var result = new Tuple<Vector3, Quaternion>[newViews.Count + 1];
            for(int i = 0; i < result.Length - 1; ++i)
            {
                result[i+1] = newViews[i];

                if(i > 0)
                    Debug.DrawLine(result[i+1].first, result[i].first, Color.yellow, 120.0f);
            }
            
            // Forces an upward walk over the sampled array. The end id equals the array's length,
            // so the walk runs until the helper falls off the array and returns -1.
            s_increasingViewId = true;
            return CreateLineSegments(1, result.Length, startSpeed, endSpeed, result);
        }

        /// <summary>
        /// Calculate bezier control points
        /// </summary>
        /// <param name="t">Interpolation degree</param>
        private static Tuple<Vector3, Quaternion> GetBezierPoint(float t, Tuple<Vector3, Quaternion>[] controlPoints,
            int index, int count)
        {
            if (count == 1)
                return controlPoints[index];

            var P0 = GetBezierPoint(t, controlPoints, index, count - 1);
            var P1 = GetBezierPoint(t, controlPoints, index + 1, count - 1);
            return new Tuple<Vector3,Quaternion> {first = Vector3.Lerp(P0.first, P1.first, 1-t), second = Quaternion.Lerp(P0.second, P1.second, 1-t)};
        }

        private static IEnumerable<MovementInstruction> CreateLineSegments(int startViewId, int endViewId, float startSpeed, float endSpeed, Tuple<Vector3,Quaternion>[] views)
        {
            List<MovementInstruction> instructions = new List<MovementInstruction>();
            var currentView = FindFirstValidView(startViewId, out int startingViewId, views);
            // When the start resolves to the end view, one zero-distance instruction holds the
            // pose there.
            if (startingViewId == endViewId)
            {
                // A path from a view to itself holds the camera there.
                var hold = new LinearMovementInstruction();
                hold.StartPosition = hold.EndPosition = currentView.first;
                hold.StartRotation = hold.EndRotation = currentView.second;
                hold.StartSpeed = startSpeed;
                hold.EndSpeed = endSpeed;
                instructions.Add(hold);
                return instructions;
            }

            // The first pass sums the polyline length so that one constant acceleration spans the
            // whole path rather than each segment.
            var distance = 0.0f;
            
            var nextViewId = NextViewId(startingViewId);
            var nextPos = FindFirstValidView(nextViewId, out nextViewId, views).first;
            var prevPos = currentView.first;
            do
            {
                distance += Vector3.Distance(nextPos, prevPos);
                prevPos = nextPos;
                nextPos = FindFirstValidView(NextViewId(nextViewId), out nextViewId, views).first;
                
                if (s_increasingViewId && nextViewId > endViewId)
                    break;
                else if(!s_increasingViewId && nextViewId < endViewId)
                    break;
            } while (nextViewId >= 0);

            // Example: stored views at x=0, 10 and 30 with speeds 0 to 10 give a length of 30, an
            // average of 5, a time of 6 and an acceleration of about 1.667.
            var averageSpeed = (endSpeed + startSpeed) / 2;
            var totalTime = distance / averageSpeed;
            var acceleration = (endSpeed - startSpeed) / totalTime;

            var prevDistance = 0.0f;
            var currentDistance = 0.0f;
            
            nextViewId = NextViewId(startingViewId);
            var nextView = FindFirstValidView(nextViewId, out nextViewId, views);
            var prevView = currentView;
            // The second pass adds one instruction per consecutive pair, taking end speeds at the
            // cumulative distance. In the example above these are 5.77 at 10 and 10 at 30.
            do
            {
                currentDistance += Vector3.Distance(nextView.first, prevView.first);
                
                var li = new LinearMovementInstruction();
                li.StartPosition = prevView.first;
                li.StartRotation = prevView.second;
                li.StartSpeed = CalculateSpeed(prevDistance, startSpeed, acceleration);
                
                li.EndPosition = nextView.first;
                li.EndRotation = nextView.second;
                li.EndSpeed = CalculateSpeed(currentDistance, startSpeed, acceleration);

                instructions.Add(li);

                prevView = nextView;
                nextView = FindFirstValidView(NextViewId(nextViewId), out nextViewId, views);
                if (s_increasingViewId && nextViewId > endViewId)
                    break;
                else if(!s_increasingViewId && nextViewId < endViewId)
                    break;

                prevDistance = currentDistance;
            } while (nextViewId >= 0);
            
            return instructions;
        }

        /// <summary>
        /// Solves d = v0 t + a t^2 / 2 for t and returns v0 + a t, so the chosen root gives
        /// sqrt(v0^2 + 2ad). Example: start 10, acceleration -2.5 and distance 10 give roots 1.17
        /// and 6.83; the smaller is taken, for a speed of 7.07.
        /// </summary>
        private static float CalculateSpeed(float distance, float startSpeed, float acceleration)
        {
            // Zero acceleration means the start and end speeds are equal, so the speed is
            // constant.
            if (acceleration == 0.0f)
            {
                return startSpeed;
            }
            
            float d = startSpeed * startSpeed + 2.0f * acceleration * distance;
            float sqrtD = Mathf.Sqrt(d);

            float time = (-startSpeed + sqrtD) / acceleration;
            float time2 = (-startSpeed - sqrtD) / acceleration;

            float usableTime;

            if (acceleration >= 0)
            {
                usableTime = Mathf.Max(time, time2);
            }
            else
            {
                usableTime = Mathf.Min(time, time2);
            }
            //final speed = v + at
            return startSpeed + acceleration * usableTime;
        }

        private static int NextViewId(int viewId)
        {
            if (s_increasingViewId)
                return viewId + 1;

            return viewId - 1;
        }
        
        /// <summary>
        /// !NOTE: If there are no valid views in the array, validId will be set to -1 and the loop will be raised
        /// </summary>
        private static Tuple<Vector3, Quaternion> FindFirstValidView(int id, out int validId, Tuple<Vector3,Quaternion>[] views)
        {
            // Steps in the current direction past entries with a zero position. Reaching the array
            // end or index 0 yields -1 and a default pose, which ends the builders' loops.
            validId = id;
            while (validId < views.Length && validId >= 0 && views[validId].first == Vector3.zero)
            {
                validId = NextViewId(validId);
            }

            if (validId == views.Length || validId <= 0)
            {
                validId = -1;
                return default;
            }
            
            return views[validId];
        }
    }
}
