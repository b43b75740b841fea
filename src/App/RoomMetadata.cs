using UnityEngine;
using System;
using System.Collections.Generic;
using Game;

namespace App {
    /// <summary>
    /// This class pertains specifically to the level sequences and win streak bonus conditions.
    /// </summary>
    public class RoomMetadata {
        
        /// <summary>
        /// Order matters: level global indices follow this list, and InitLevelAttributes must run
        /// again after rooms are added, removed or reordered.
        /// </summary>
        public List<RoomSequence> rooms = new List<RoomSequence>();
        /// <summary>
        /// Must hold the same RoomSequence instances as rooms, since GetLevelAttributes(string,
        /// int) goes through this map into roomLevelIndices, which is keyed by instance.
        /// </summary>
        public Dictionary<string, RoomSequence> roomMap = new Dictionary<string, RoomSequence>();

        /// <summary>
        /// One entry per level across all rooms, indexed by global level index; e.g. rooms of 3, 4
        /// and 2 levels give indices 0-8.
        /// </summary>
        public List<LevelAttributes> levelAttributes = new List<LevelAttributes>();
        /// <summary>
        /// Maps each room to the global index of its first level; with rooms of 3, 4 and 2 levels
        /// the values are 0, 3 and 7.
        /// </summary>
        public Dictionary<RoomSequence, int> roomLevelIndices = new Dictionary<RoomSequence, int>();

        /// <summary>
        /// Precomputed per-level data: localIdx is the position within its room and globalNumber
        /// the position across all rooms.
        /// </summary>
        public class LevelAttributes {
            public int localIdx = -1;
            public int globalNumber = -1;
            public bool unavailable = true;

            public LevelAttributes(int localIdx, int globalNumber, bool unavailable) {
                this.localIdx = localIdx;
                this.globalNumber = globalNumber;
                this.unavailable = unavailable;
            }
        }

        /// <summary>
        /// Call once, to compute the roomLevelIndices and levelAttributes collections
        /// </summary>
        public void InitLevelAttributes() {
            // Both collections are cleared first so a repeat call rebuilds them rather than
            // appending, which would make Add throw on a duplicate room key.
            levelAttributes.Clear();
            roomLevelIndices.Clear();
            int levelIdx = 0;
            foreach(var room in rooms) {
                // The index of the first level (global index) in this room.
                roomLevelIndices.Add(room, levelIdx);

                // Each level in the room has an "unavailable"
                // state, which starts as unavailable and is then disabled if
                // the user meets various criteria.
                for(int i=0; i<room.levels.Count; i++) {
                    // Every level starts unavailable; UpdateLevelAvailabilities clears the flag
                    // later.
                    var attrs = new LevelAttributes(i, levelIdx, true);
                    levelAttributes.Add(attrs);
                    levelIdx++;
                }
            }
        }

        /// <summary>
        /// Call when we want to recalculate the global index of the level the player is allowed to play
        /// Must be called regularly when game data changes such as when completing a level.
        /// </summary>
        public void UpdateLevelAvailabilities() {
            // Throws if rooms is empty or InitLevelAttributes has not run, because
            // levelAttributes[0] is read unconditionally.
            var profiler = Util.ScriptProfiler.Get();
            profiler.Measure("UpdateLevelAvailabilities");

            // Calculate the global idx of the next allowable level the user can play.
            // If the user has beaten every level in the game then the play will be allowed to play the most recent level.
            int upToIdx = -1; // This will represent the latest level index the player can play. -1 means from the first level.
            // Only rooms opened by the key gates are walked; the gate index is already clamped to
            // rooms.Count-1, so at most every room is scanned.
            int currIdx = GetGateProgressIndex() + 1;
            Debug.Log("roomProgress: " + currIdx);
            // Once any room is scanned, upToIdx becomes at least 0, so the "all levels available"
            // branch runs only when no room is scanned.
            for(int i=0, n=Mathf.Min(currIdx, rooms.Count); i<n; i++) {
                int levelIdx = 0;
                var room = rooms[i];
                while(levelIdx < room.levels.Count) {
                    // The last level in the room will be a bonus level (derpy) which may or may not need to be beaten
                    // before beating subsequent rooms so it will be exempt from the check unless 
                    // it is the last level in the last room (meaning all levels have been completed).
                    if(levelIdx==room.levels.Count-1 && i==n-1) {
                        break;
                    }

                    var levelProgress = StaticGameData.GetLevelProgressData(room, levelIdx);
                    if(levelProgress != null && levelProgress.CanAccessNextLevel) {
                        levelIdx++;
                    } else {
                        break;
                    }
                }
                // Global index of the frontier level; scanning stops at the first room with an
                // uncompleted level.
                upToIdx = roomLevelIndices[room] + levelIdx;
                if(levelIdx < room.levels.Count) {
                    break;
                }
            }

            var attrs = levelAttributes[0];
            attrs.unavailable = false; // the 1st level is always available

            // Now set the "unavailable" state for every room to maintain a certain progress.
            if(upToIdx > -1) {

                // Levels 1..upToIdx open, e.g. upToIdx 4 opens levels 0-4 and closes the rest; an
                // upToIdx past the last level would throw.
                for(int i=1; i<=upToIdx; i++) {
                    attrs = levelAttributes[i];
                    attrs.unavailable = false;
                }

                for(int i=upToIdx+1; i<levelAttributes.Count; i++) {
                    attrs = levelAttributes[i];
                    attrs.unavailable = true;
                }
            } else { // all levels available if we get here
                for(int i=1; i<levelAttributes.Count; i++) {
                    attrs = levelAttributes[i];
                    attrs.unavailable = false;
                }
            }

            profiler.StopMeasure("UpdateLevelAvailabilities");
        }

        /// <summary>
        /// Counts rooms whose every level allows access to the next; returns early at the first
        /// room with an uncompleted level, and clamps to rooms.Count-1 only when all rooms are
        /// complete.
        /// </summary>
        public int GetRoomProgressIndex() {
            // Calculate the global idx of the next allowable level the user can play.
            // If the user has beaten every level in the game then the play will be allowed to play the most recent level.
            int upToIdx = 0; // This will represent the number of rooms the player can play.
            foreach(var room in rooms) {
                int levelIdx = 0;
                while(levelIdx < room.levels.Count) {
                    var levelProgress = StaticGameData.GetLevelProgressData(room, levelIdx);
                    if(levelProgress != null && levelProgress.CanAccessNextLevel) {
                        levelIdx++;
                    } else {
                        return upToIdx;
                    }
                }
                ++upToIdx;
            }
            return Mathf.Clamp(upToIdx, 0, rooms.Count-1);
        }

        /// <summary>
        /// Counts thresholds met by total keys earned, stopping at the first unmet one, e.g. 25
        /// keys with thresholds 10, 20, 30 gives 2.
        /// </summary>
        public int GetGateProgressIndex() {
            int upToIdx = 0;
            int completedLevels = StaticGameData.CurrentProgressData.GetTotalKeysEarned();
            for(int i = 0; i < StaticGameData.baseGamePrefs.hardGatesThresholds.Count; i++) {
                int levelsNeeded = StaticGameData.baseGamePrefs.hardGatesThresholds[i];
                if(completedLevels < levelsNeeded) {
                    return upToIdx;
                }else {
                    upToIdx++;
                }
            }
            // Clamped so the result can index rooms; with no rooms this becomes Clamp(n, 0, -1),
            // which returns 0.
            return Mathf.Clamp(upToIdx, 0, rooms.Count-1);
        }

        /// <summary>
        /// Returns precalculated room index / availability information about a level.
        /// </summary>
        public LevelAttributes GetLevelAttributes(RoomSequence room, int levelIdx) {
            // Throws KeyNotFoundException for a room not in rooms at the last InitLevelAttributes
            // call, and an out-of-range levelIdx reads a neighbouring room's level or throws.
            int roomLevelOffset = roomLevelIndices[room];
            int globalLevelIdx = roomLevelOffset + levelIdx;
            return levelAttributes[globalLevelIdx];
        }

        /// <summary>
        /// Same as above, does a lookup on the room using the room name.
        /// </summary>
        public LevelAttributes GetLevelAttributes(string roomName, int levelIdx) {
            var room = roomMap[roomName];
            return GetLevelAttributes(room, levelIdx);
        }

        /// <summary>
        /// Same as above but uses total level index to determine
        /// info about a particular level in the funnel.
        /// Note: Global level indices ranges from 0 (first level of entire funnel) to TotalLevels()-1.
        /// </summary>
        public LevelAttributes GetLevelAttributes(int globalLevelIdx) {
            // Unlike the room-based overloads, out-of-range indices return null instead of
            // throwing.
            if(globalLevelIdx >= 0 && globalLevelIdx < levelAttributes.Count) {
                return levelAttributes[globalLevelIdx];
            } else {
                return null;
            }
        }

        // Util function, expensive, do any where but in a performance-critical section
        public int GetRoomIndex(RoomSequence room) {
            for(int i=0; i<rooms.Count; i++) {
                if(rooms[i] == room) {
                    return i;
                }
            }
            return -1;
        }

        public int GetRoomIndex(string roomName) {
            // Uses the shared StaticGameData.roomMetadata, not this instance, and throws if the
            // name is unknown.
            var rsd = StaticGameData.roomMetadata.roomMap[roomName];
            int roomIdx = StaticGameData.roomMetadata.GetRoomIndex(rsd);
            return roomIdx;
        }

        // Util function: Takes in a room that is in the funnel and finds the global
        //                index of the first level in that room.
        public int GetFirstLevelForRoom(RoomSequence room) {
            if( roomLevelIndices.ContainsKey(room) ) {
                return roomLevelIndices[room];
            }

            return -1;
        }

        public int GetLastLevelForRoom(RoomSequence room) {
            if( roomLevelIndices.ContainsKey(room) ) {
                // For a room with 4 levels starting at global 3 this gives 6; an empty room gives
                // one less than its first index.
                return roomLevelIndices[room] + (room.levels.Count-1);
            }

            return -1;
        }

        public RoomSequence GetPreviousRoom(RoomSequence room) {
            int roomIndex = rooms.IndexOf(room);

            if(roomIndex != -1 && roomIndex > 0) {
                return rooms[roomIndex - 1];
            } else {
                return null;
            }
        }

        public RoomSequence GetNextRoom(RoomSequence room) {
            int roomIndex = rooms.IndexOf(room);

            if(roomIndex != -1 && roomIndex < rooms.Count - 1) {
                return rooms[roomIndex + 1];
            } else {
                return null;
            }
        }

        // Returns the room that contains the given global level index,
        // or null if no room contains it.
        public RoomSequence GetRoomForGlobalLevelIdx(int globalLevelIdx) {
            RoomSequence prevRoom = null;
            foreach(var room in rooms) {
                // Assumes every room in rooms is a key in roomLevelIndices; otherwise the lookup
                // throws.
                if(roomLevelIndices[room] == globalLevelIdx) {
                    /// If the checked level part R is the equal to this room's level offset then 
                    /// this is the room we need.
                    /// Test roomLevelIndices dict:
                    /// Key:R   Val:L          Room----------------------  Levels------------------------------------ LevelIdxs
                    /// 0 	    0 	        Room 0: R0L0, R0L1, R0L2, 			R0L0	R0L1	R0L2		            	 0-2 globalLevelIdx
                    /// 1 	    3 	        Room 1: R1L0, R1L1, R1L2, R1L3      R1L0    R1L1    R1L2    R1L3                  3-6 globalLevelIdx
                    /// 2 	    7 	        Room 2: R2L0, R2L1,                 R2L0    R2L1                                  7-8 globalLevelIdx
                    /// 
                    return room;
                }

                if(roomLevelIndices[room] > globalLevelIdx) {
                    /// If the checked level part R is the greater than this room's level offset then
                    /// we definitely know that previous check must have been contained in the last room.
                    /// Test roomLevelIndices dict:
                    /// Key:R   Val:L          Room----------------------  Levels------------------------------------ LevelIdxs
                    /// 0 	    0 	        Room 0: R0L0, R0L1, R0L2, 			R0L0	R0L1	R0L2		            	 0-2 globalLevelIdx
                    /// 1 	    3 	        Room 1: R1L0, R1L1, R1L2, R1L3      R1L0    R1L1    R1L2    R1L3                  3-6 globalLevelIdx
                    /// 2 	    7 	        Room 2: R2L0, R2L1,                 R2L0    R2L1                                  7-8 globalLevelIdx
                    /// 
                    return prevRoom;
                } else {
                    // keep track of the previous room to determine the last room case.
                    prevRoom = room;
                }
            }

            // The above loop assumes that globalLevelIdx is not contained directly in the last room,
            // use the below code to determine whether globalLevelIdx corresponds to the last room.
            // This is done by looping over each level in the previous room looking for a level
            // that has an index matching roomLevelIndices[prevRoom]+level.
            if(prevRoom != null) {
                // Index past the last room's levels returns null rather than the last room.
                int lastRoomLevelOffset = roomLevelIndices[prevRoom];
                for(int levelIdx=0; levelIdx < prevRoom.levels.Count; levelIdx++) {
                    if(lastRoomLevelOffset+levelIdx == globalLevelIdx) {
                        return prevRoom;
                    }
                }

                prevRoom = null;
            }

            return prevRoom;
        }

        /// <summary>
        /// Assumes availability is a prefix: returns the index just before the first unavailable
        /// level, never below 0, and -1 only when the list is empty.
        /// </summary>
        public int GetLastAvailableLevelIndex() {
            int availableLevelIdx = -1;
            foreach(var attrs in levelAttributes) {
                if(attrs.unavailable) {
                    return Mathf.Max(0, availableLevelIdx);
                }

                availableLevelIdx++;
            }

            return availableLevelIdx;
        }

        /// <summary>
        /// Returns the streak reward at the given index in the named room if it exists or null otherwise.
        /// </summary>
        public WinningStreak GetStreakReward(string roomName, int streakIndex) {
            RoomSequence room;

            // check the room exists
            if(roomMap.TryGetValue(roomName, out room)) {

                // Out-of-range indices and unknown rooms log an error and return null instead of
                // throwing.
                if(streakIndex >= 0 && streakIndex < room.streaks.Count) {
                    return room.streaks[streakIndex]; 
                } else {
                    Debug.LogError( "No streak with index " + streakIndex + " in room \"" +  roomName + "\""); 
                }
            } else 
                Debug.LogError( "Could not find room \"" +  roomName + "\" while attempting to find a streak."); 

            return null;
        }

        public int TotalLevels() {
            int n = 0;
            foreach(var room in rooms) {
                n += room.levels.Count;
            }
            return n;
        }
    }
}
