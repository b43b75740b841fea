/*
 * Tracks network state at three levels, no connection, local network reachable, and internet
 * confirmed by a ping, and exposes one-frame flags for when internet is gained or lost. Awake
 * picks the starting state from reachability alone. Each Update clears the flags and runs the
 * state machine, repeating it in the same frame after a step up so the next check starts at once.
 * In the local state a ping is sent and retried every pingTimeout seconds until one succeeds; in
 * the internet state a ping is resent every recheckInterval seconds, and one that times out drops
 * back to the local state. ChangeState sets the flags and, on entering the internet state, calls
 * ADConnectionManager.TryAutoLogin.
 */
using UnityEngine;

namespace App
{
	public class NetworkManagerLogic : MonoBehaviour
    {
        public enum State
        {
            NoConnection,
            LocalNetworkConnectivity,
            InternetConnectivity,
        }

        State currentState = State.NoConnection;

        public State CurrentState { get { return this.currentState; } }

        /// <summary>
        /// Ping in flight, or null when none is running; cleared on success, timeout or loss of
        /// reachability.
        /// </summary>
        Ping pinger;
        /// <summary>
        /// Seconds since pinger was created, compared against pingTimeout.
        /// </summary>
        float pingDelay;
        const float pingTimeout = 10.0f;

        /// <summary>
        /// Seconds waited in the internet state since the last check; reset on entering that state
        /// and after each ping finishes.
        /// </summary>
        float recheckDelay;
        const float recheckInterval = 30f;

        /// <summary>
        /// Valid only for the frame in which Update set them, since each Update clears them first.
        /// </summary>
        bool connectionLostThisFrame = false;
        bool connectionGainedThisFrame = false;

        public bool ConnectionLostThisFrame { get { return this.connectionLostThisFrame; } }
        public bool ConnectionGainedThisFrame { get { return this.connectionGainedThisFrame; } }

        public void Awake()
        {
            if(this.CanReachLocalNetwork)
            {
                this.currentState = State.LocalNetworkConnectivity; 
            }
            else
            {
                this.currentState = State.NoConnection;
            }
        }

        public bool CanReachLocalNetwork
        {
            get
            {
                // Reflects only the device's reported reachability, not a confirmed internet
                // route.
                return Application.internetReachability != NetworkReachability.NotReachable;
            }
        }

        public void Update()
        {
            connectionGainedThisFrame = false;
            connectionLostThisFrame = false;

            bool shouldCheckAgain = false;

            // Only the steps NoConnection to Local and Local to Internet request another pass, so
            // one Update runs the switch at most three times.
            do
            {
                shouldCheckAgain = false;

                switch (this.currentState)
                {
                    case State.NoConnection:
                        // Application.internetReachability gets netowrk status with virtually no delays
                        if (CanReachLocalNetwork)
                        {
                            ChangeState(State.LocalNetworkConnectivity);
                            shouldCheckAgain = true;
                        }
                        break;

                    case State.LocalNetworkConnectivity:

                        if (!CanReachLocalNetwork)
                        {
                            if(this.pinger != null)
                            {
                                this.pinger.DestroyPing();
                                this.pinger = null;
                            }

                            ChangeState(State.NoConnection);
                        } 
                        else
                        {
                            if (this.pinger == null)
                            {
                                this.pinger = new Ping("8.8.8.8");
                                this.pingDelay = 0;
                            } 
                            else
                            {
                                this.pingDelay += Time.deltaTime;

                                // Apparently the ping never times out
                                if (this.pingDelay >= pingTimeout)
                                {
                                    // Dropping the ping makes the next Update send a fresh one, so
                                    // attempts repeat every pingTimeout seconds, about 600 frames
                                    // at 60 frames per second.
                                    this.pinger.DestroyPing();
                                    this.pinger = null;
                                }
                                else
                                {
                                    // A finished ping counts as internet access only when it
                                    // reports a valid ping time.
                                    if(pinger.isDone && pinger.time >= 0)
                                    {
                                        this.pinger = null;

                                        ChangeState(State.InternetConnectivity);
                                        // The extra pass runs the internet case in this same
                                        // frame, adding this frame's time to the just-reset
                                        // recheckDelay.
                                        shouldCheckAgain = true;
                                    }
                                }
                            }
                        }
                        break;

                    case State.InternetConnectivity:
                        if (!CanReachLocalNetwork)
                        {
                            if (this.pinger != null)
                            {
                                this.pinger.DestroyPing();
                                this.pinger = null;
                            }

                            ChangeState(State.NoConnection);
                        }
                        else
                        {
                            if (this.pinger == null)
                            {
                                // With recheckInterval at 30, a new ping starts on the first frame
                                // where the accumulated time reaches 30 seconds.
                                this.recheckDelay += Time.deltaTime;

                                if(this.recheckDelay >= recheckInterval)
                                {
                                    this.pinger = new Ping("8.8.8.8");
                                    this.pingDelay = 0;
                                    recheckDelay = 0.0f;
                                }
                            } 
                            else
                            {
                                this.pingDelay += Time.deltaTime;

                                // Apparently the ping never times out
                                if (this.pingDelay >= pingTimeout)
                                {
                                    this.pinger.DestroyPing();
                                    this.pinger = null;
                                    this.recheckDelay = 0.0f;

                                    // A timed-out recheck only falls back to the local state,
                                    // whose next Update starts a new ping.
                                    ChangeState(State.LocalNetworkConnectivity);
                                }
                                else
                                {
                                    if (pinger.isDone && pinger.time >= 0)
                                    {
                                        this.pinger = null;
                                        // A successful recheck restarts the 30-second wait.
                                        this.recheckDelay = 0.0f;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            } while (shouldCheckAgain);
        }

        void ChangeState(State state)
        {
            // Leaving the internet state, for either lower state, counts as a loss.
            if (this.currentState == State.InternetConnectivity)
            {
                this.connectionLostThisFrame = true;
            }

            if (state == State.InternetConnectivity)
            {
                this.connectionGainedThisFrame = true;

                ADConnectionManager.TryAutoLogin();

                // Makes the first recheck come recheckInterval seconds after internet is
                // confirmed.
                this.recheckDelay = 0;
            }

            this.currentState = state;
        }
    }
}
