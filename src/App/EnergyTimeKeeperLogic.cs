/*
 * Tracks the player's lives as a MonoBehaviour. Awake restores the life count and the start of the
 * current recharge countdown from PlayerPrefs. Every frame, UpdateLifeCounters adds one life per
 * elapsed recharge interval up to the energy cap and refreshes the countdowns exposed by the
 * properties. AddLife applies rewards or spending, and SaveNow writes both values back under the
 * same keys Awake reads. OnEnergyChange fires when Awake, an update or AddLife changes the count.
 */
using UnityEngine;
using Util;
using UnityEngine.Events;
using System;
using Game;
using Game.Statistics;

namespace App
{
    public class EnergyTimeKeeperLogic : MonoBehaviour
    {
        /// <summary>
        /// Local time at which the current recharge interval started. SaveNow stores it as a UTC
        /// Unix timestamp.
        /// </summary>
        System.DateTime lastCountdownStartTime = new System.DateTime ();
        int maxLives;
        long secondsBetweenLives;
        /// <summary>
        /// Both countdowns hold -1 while lives are at the cap.
        /// </summary>
        long secondsToNextLife = -1;
        long secondsToMaxLives = -1;
        int slots;

        int currentLives = 0;
        public UnityAction OnEnergyChange;

        public int MaxLives
        {
            get { return maxLives; }
        }

        public long SecondsToNextLife
        {
            get { return secondsToNextLife; }
        }

        public long SecondsToMaxLives
        {
            get { return secondsToMaxLives; }
        }

        public int CurrentLives
        {
            get { return currentLives; }
        }

        void Awake()
        {
            var infHeartsCtrl = Game.InfiniteHeartsTimerController.Get();
            infHeartsCtrl.Initialize();

            int oldCurrentLives = currentLives;

            InitCoreMembers();
            // A missing or empty key means there is no saved countdown, so recharge is timed from
            // now.
            string secs = PlayerPrefs.GetString( "lastLifeTickUTC", null );
            if ( secs == null || secs == string.Empty )
            {
                lastCountdownStartTime = System.DateTime.Now;
            }
            else
            {
                lastCountdownStartTime = GameMath.UTCUnixTimestampToLocalDateTime( double.Parse( secs ) );
            }

            if ( oldCurrentLives != currentLives && OnEnergyChange != null )
            {
                OnEnergyChange();
            }
        }

        void Start()
        {
            InitCoreMembers();
            UpdateLifeCounters();
        }

        void InitCoreMembers()
        {
            maxLives = StaticGameData.GetPlayerEnergyCap();

            secondsBetweenLives = StaticGameData.baseGamePrefs.lifeRechargeTimeInSeconds;
            currentLives = PlayerPrefs.GetInt( "currentLives", maxLives );
            slots = StaticGameData.CurrentProgressData.ExtraEnergySlots;
        }

        void Update()
        {
            UpdateLifeCounters();
        }

        void UpdateLifeCounters()
        {
            maxLives = StaticGameData.GetPlayerEnergyCap();
            secondsBetweenLives = StaticGameData.baseGamePrefs.lifeRechargeTimeInSeconds;
            slots = StaticGameData.CurrentProgressData.ExtraEnergySlots;

            int oldCurrentLives = currentLives;

            if ( slots != StaticGameData.CurrentProgressData.ExtraEnergySlots)
            {
                InitCoreMembers();
            }

            if ( currentLives < maxLives )
            {
                System.DateTime currTime = System.DateTime.Now;
                long currTimeTicks = currTime.Ticks;
                long lastTimeTicks = lastCountdownStartTime.Ticks;

                // Integer division drops partial seconds. If the clock has moved backwards the
                // value is negative, and no lives are added.
                long secondsSince = ( currTimeTicks - lastTimeTicks ) / System.TimeSpan.TicksPerSecond;

                int lifeChange = 0;

                // Example: interval 300, 3 of 5 lives, 700 s elapsed. Two passes give lifeChange 2
                // and leave 100 s. The clamp below keeps the total at the cap. A zero interval
                // still ends the loop through the break.
                while ( secondsSince >= secondsBetweenLives )
                {
                    secondsSince -= secondsBetweenLives;
                    lifeChange++;

                    if ( ( lifeChange + currentLives ) > maxLives )
                    {
                        break;
                    }
                }

                currentLives = Mathf.Clamp( currentLives + lifeChange, 0, maxLives );

                if ( lifeChange > 0 )
                {
                    PlayerStatsController.Get().OnEnergyGained(lifeChange, EnergyGainSource.Waited);
                    // The countdown restarts at the current time, so leftover seconds (100 in the
                    // example) do not count toward the next life.
                    lastCountdownStartTime = currTime;
                    lastTimeTicks = currTimeTicks;
                }

                //	Determine Seconds to next life/ until full lives
                if ( currentLives < maxLives )
                {
                    secondsToNextLife = secondsBetweenLives - ( currTimeTicks - lastTimeTicks ) / System.TimeSpan.TicksPerSecond;
                    // Example: cap 5, 3 lives, interval 300, 100 s into the countdown. The next
                    // life comes in 200 s, and lives are full in 200 + 1 × 300 = 500 s.
                    secondsToMaxLives = secondsToNextLife + ( ( maxLives - currentLives ) - 1 ) * secondsBetweenLives;
                }
                else
                {
                    secondsToNextLife = -1;
                    secondsToMaxLives = -1;
                }

                //    save state on new life
                if ( lifeChange > 0 )
                {
                    SaveNow();
                }
            }
            else
            {
                // While lives are full the start keeps moving to now, so after a life is spent the
                // first recharge is timed from that moment.
                lastCountdownStartTime = System.DateTime.Now;

                secondsToNextLife = -1;
                secondsToMaxLives = -1;
            }

            if ( oldCurrentLives != currentLives && OnEnergyChange != null )
            {
                OnEnergyChange();
            }
        }

        public void SaveNow()
        {
            PlayerPrefs.SetInt( "currentLives", currentLives );
            PlayerPrefs.SetString( "lastLifeTickUTC", DateTimeUtility.ToUTCUnixTimestamp( lastCountdownStartTime ).ToString() );
        }

        /// <summary>
        /// A negative amount spends lives, clamped at 0, and a Waited source restarts the
        /// countdown. UpdateLifeCounters then recomputes the timers before the state is saved, and
        /// it can raise OnEnergyChange a second time.
        /// </summary>
        public void AddLife( int amount, EnergyGainSource source )
        {
            int oldCurrentLives = currentLives;

            currentLives = Mathf.Clamp( currentLives + amount, 0, maxLives );
            
            if ( source == EnergyGainSource.Waited)
            {				
                lastCountdownStartTime = System.DateTime.Now;
            }

            if ( oldCurrentLives != currentLives && OnEnergyChange != null )
            {
                OnEnergyChange();
            }

            UpdateLifeCounters();
            SaveNow();

            // Statistics receive the requested amount rather than the clamped change, and spending
            // is not reported.
            if(amount >= 0)
            {
                PlayerStatsController.Get().OnEnergyGained(amount, source);
            }
        }

        public bool PlayerCanEnterLevel()
        {
            // Entry is allowed with enough lives for the configured cost, or while infinite hearts
            // mode is on. No lives are deducted here.
            if ( CurrentLives >= StaticGameData.baseGamePrefs.costInLivesToEnterLevel || InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn() )
            {
                return true;
            }
            return false;
        }
    }
}
