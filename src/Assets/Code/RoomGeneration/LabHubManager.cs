/*
 * Holds the alarms, doors and stairs of one lab and answers navigation queries over them by layer.
 * Callers register elements with AddAlarm, AddDoor and AddStair, then ask for a stair, door or
 * alarm to head for. The stair and door queries take an optional ignore list and return true only
 * when something lies in the requested direction; otherwise they fall back to the opposite
 * direction and return false. Layer numbers shrink going up: a stair joins LowerLayer with the
 * layer above it, LowerLayer - 1, and one-way stairs are never picked as candidates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using UnityEngine;


namespace LuckyTower.RoomGeneration
{
    public class LabHubManager
    {
        private List<LabAlarm> m_alarms = new List<LabAlarm>();
        private List<Door> m_doors = new List<Door>();
        private List<LabStair> m_stairs = new List<LabStair>();        
        
        
        private LabConfiguration m_labConfig;
        public LabConfiguration LabConfig => m_labConfig;
        
        public LabHubManager(LabConfiguration labConfig, int height)
        {
            m_labConfig = labConfig;
            m_numberOfFloors = height;
        }

        
        private int m_numberOfFloors;
        public int NumberOfFloors => m_numberOfFloors;

        
        public void AddAlarm(LabAlarm alarm)
        {
            m_alarms.Add(alarm);
        }

        public void AddDoor(Door door)
        {
            m_doors.Add(door);
        }

        /// <summary>
        /// Stairs are keyed by their upper waypoint object, so a second call with the same
        /// upperWaypoint is ignored even if its other arguments differ. lowerLayer is the bottom
        /// layer, and the top of the stair is on lowerLayer - 1.
        /// </summary>
        public void AddStair(Transform upperWaypoint, Transform lowerWaypoint, int lowerLayer, bool oneWay)
        {
            if (m_stairs.Count > 0 && m_stairs.Any(a => a.UpperTarget.gameObject == upperWaypoint.gameObject))
                return;
            
            m_stairs.Add(new LabStair()
            {
                LowerLayer = lowerLayer, 
                LowerTarget = lowerWaypoint, 
                UpperTarget = upperWaypoint, 
                OneWay = oneWay
            });
        }
        
        /// <summary>
        /// Going up, candidates have LowerLayer == layer and are measured to their LowerTarget.
        /// Going down, candidates have LowerLayer - 1 == layer and are measured to their
        /// UpperTarget. Example: on layer 3 going up, a stair with LowerLayer 3 matches, while one
        /// with LowerLayer 4 only serves the downward fallback. If neither direction matches, the
        /// search runs once more over all stairs and then returns false, with nextStair left at the
        /// first non-ignored stair.
        /// </summary>
        public bool GetClosestStair(Vector2 pos, int layer, bool up, out LabStair nextStair, List<LabStair> ignore = null)
        {
            if (ignore == null)
                ignore = new List<LabStair>();
            
            var result = new List<LabStair>(m_stairs).Except(ignore).ToList();
            // Captured by the local function, so it must start at MaxValue before
            // CheckBothDirections first runs.
            var closestDist = float.MaxValue;
            int tries = 0;
            
            if (result.Count == 0)
            {
                DebugX.LogError("found no stairs at all, setting player transform as target", DebugX.Team.Josua);
                // When no stair is left after ignoring, a new stair with both targets set to the
                // player's transform is returned, so callers still get a usable target.
                nextStair = new LabStair() {LowerTarget = Player.CurrentPlayer.transform, UpperTarget = Player.CurrentPlayer.transform};

                return false;
            }

            // set first element as default
            nextStair = result[0];

            while (true) // weird syntax but it should do
            {
                if (result.Any(a => up ? a.LowerLayer == layer && !a.OneWay : 
                    a.LowerLayer - 1 == layer && !a.OneWay))
                {
                    CheckBothDirections(up, ref nextStair);
                    return true;
                } 
                // Nothing leads the requested way, so the nearest stair in the opposite direction
                // is chosen, and false tells the caller it goes the other way.
                if (result.Any(a => up ? a.LowerLayer - 1 == layer && !a.OneWay : 
                    a.LowerLayer == layer && !a.OneWay))
                {
                    DebugX.Log($"no stair found in {(up ? "up" : "down")} direction from {layer}", DebugX.Team.Josua);

                    CheckBothDirections(!up, ref nextStair);
                    return false;
                }
                
                // retry once with all the stairs
                if (tries++ != 0)
                    break;
                                
                // Reached on the first pass only, because tries++ yields 0 then; on the second
                // pass the check above breaks out.
                DebugX.LogError("found no stair that is on the current floor and/or not ignored. Trying again without the ignore.", DebugX.Team.Josua);
                
                result.Clear();
                result.AddRange(m_stairs);
            }
            
            DebugX.LogError($"found no stair on the current floor, even when ignoring the ignored with {result.Count} potential stairs", DebugX.Team.Josua);
            return false;
            
            
            // Uses the same filter as the matching Any check and keeps the stair whose entry end
            // is nearest pos. Because the comparison is a strict >, the earlier stair wins when
            // two are the same distance away.
            void CheckBothDirections(bool checkingUp, ref LabStair next)
            {
                foreach (var stair in result.Where(a => checkingUp ? a.LowerLayer == layer && !a.OneWay : 
                    a.LowerLayer - 1 == layer && !a.OneWay))
                {
                    if (closestDist > Vector2.Distance(pos, checkingUp ? stair.LowerTarget.position : stair.UpperTarget.position))
                    {
                        closestDist = Vector2.Distance(pos, checkingUp ? stair.LowerTarget.position : stair.UpperTarget.position);
                        next = stair;
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows the same search, fallback and retry order as GetClosestStair, but picks one
        /// matching stair uniformly at random instead of by distance.
        /// </summary>
        public bool GetRandomStair(int layer, bool up, out LabStair nextStair, List<LabStair> ignore = null)
        {
            if (ignore == null)
                ignore = new List<LabStair>();
            
            var result = new List<LabStair>(m_stairs).Except(ignore).ToList();
            int tries = 0;

            if (result.Count == 0)
            {
                DebugX.LogError("found no stairs at all, setting player transform as target", DebugX.Team.Josua);
                nextStair = new LabStair() {LowerTarget = Player.CurrentPlayer.transform, UpperTarget = Player.CurrentPlayer.transform};

                return false;
            }

            // set first element as default
            nextStair = result[0];

            while (true) // weird syntax but it should do
            {
                if (result.Any(a => up ? a.LowerLayer == layer && !a.OneWay : 
                    a.LowerLayer - 1 == layer && !a.OneWay))
                {
                    CheckBothDirections(up, ref nextStair);
                    return true;
                } 

                if (result.Any(a => up ? a.LowerLayer - 1 == layer && !a.OneWay : 
                    a.LowerLayer == layer && !a.OneWay))
                {
                    CheckBothDirections(!up, ref nextStair);
                    return false;
                }
                
                // retry once with all the stairs
                if (tries++ != 0)
                    break;
                                
                DebugX.LogError($"found no stair (up {up}, layer {layer}) that is on the current floor and/or not ignored. Trying again without the ignore.", DebugX.Team.Josua);
                
                result.Clear();
                result.AddRange(m_stairs);
            }
            
            DebugX.LogError($"found no stair on the current floor, even when ignoring the ignored with {result.Count} potential stairs", DebugX.Team.Josua);
            return false;
            
            
            void CheckBothDirections(bool up, ref LabStair next)
            {
                var cands = result.Where(a => up ? a.LowerLayer == layer && !a.OneWay : a.LowerLayer - 1 == layer && !a.OneWay);
                // Random.Range with ints excludes the upper bound, so the index runs from 0 to
                // Count - 1. Count is at least 1 because the matching Any check passed.
                next = cands.ElementAt(UnityEngine.Random.Range(0, cands.Count()));
            }
        }
        
        /// <summary>
        /// Scans every alarm regardless of state; ties keep the earlier registered alarm, and an
        /// empty registry yields null.
        /// </summary>
        public LabAlarm GetClosestAlarm(Vector2 pos)
        {
            if(m_alarms.Count == 0)
                return null;
            
            var closestDist = Vector2.Distance(pos, m_alarms[0].transform.position);
            var closestAlarm = m_alarms[0];

            foreach (var alarm in m_alarms)
            {
                if (Vector2.Distance(pos, alarm.transform.position) < closestDist)
                {
                    closestDist = Vector2.Distance(pos, alarm.transform.position);
                    closestAlarm = alarm;
                }                
            }

            return closestAlarm;
        }

        /// <summary>
        /// Claims the nearest Off alarm by setting it to TurnOn before returning it, so repeated
        /// calls hand out different alarms until none are Off, after which this returns false with
        /// a null alarm.
        /// </summary>
        public bool GetClosestOffAlarm(Vector2 pos, out LabAlarm alarm)
        { 
            alarm = null;
			
            //if any alarm is available to turn on
            if (m_alarms.Any(a => a.LabAlarmState == LabAlarm.LabAlarmStates.Off))
            {
                //find closest available alarm
                alarm = m_alarms.Where(b => b.LabAlarmState == LabAlarm.LabAlarmStates.Off)
                    .OrderBy(a => Vector2.Distance(a.transform.position, pos)).FirstOrDefault();
				
                alarm.LabAlarmState = LabAlarm.LabAlarmStates.TurnOn;
            
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when every registered alarm is On; alarms in TurnOn do not count, and with no
        /// alarms at all it returns true because 0 equals 0.
        /// </summary>
        public bool LabAlertet() => m_alarms.Where(a => a.LabAlarmState == LabAlarm.LabAlarmStates.On).Count() == m_alarms.Count;


        /// <summary>
        /// A door on the same layer wins and returns true. Otherwise the door with the smallest
        /// layer difference in the requested direction is taken (up means a smaller OwnLayer), or
        /// failing that the nearest in the other direction with false. Example: from layer 5 going
        /// up with doors on 2 and 4, door 4 is chosen; with only a door on 7, 7 is returned and the
        /// result is false.
        /// </summary>
        public bool GetDoorInDirection(int layer, bool up, out Door d, List<Door> ignore = null)
        {
            if (ignore == null)
                ignore = new List<Door>();
            
            var result = new List<Door>(m_doors).Except(ignore).ToList();
            
            // If every door is ignored, the first registered door is returned regardless of the
            // ignore list; with no doors at all, d is null.
            if (result.Count == 0 || m_doors.Count == 0)
            {
                DebugX.LogError($"found no doors at all, setting {m_doors.FirstOrDefault()} as target", DebugX.Team.Josua);
                d = m_doors.FirstOrDefault();

                return false;
            }
            
            // set first element as default
            d = result[0];

            if (result.Any(a => a.OwnLayer == layer))
            {
                d = result.First(a => a.OwnLayer == layer);
                return true;
            }
            
            if (result.Any(a => up ? a.OwnLayer < layer : a.OwnLayer > layer))
            {
                CheckBothDirections(up, ref d);
                return true;
            }

            CheckBothDirections(!up, ref d);
            return false;


            void CheckBothDirections(bool checkingUp, ref Door next)
            {
                var closestDist = int.MaxValue;
                
                foreach (var door in result.Where(a => checkingUp ? a.OwnLayer < layer : a.OwnLayer > layer))
                {
                    if (closestDist > Mathf.Abs(layer - door.OwnLayer))
                    {
                        closestDist = Mathf.Abs(layer - door.OwnLayer);
                        next = door;
                    }
                }
            }
        }
    }
}
