/*
 * Wraps a WWW request so that a coroutine yielding on it stops waiting after a set number of
 * seconds. Each time Unity polls keepWaiting, the frame time is added to a counter. Once the
 * counter passes the limit, waiting ends even if the download is unfinished, and timedOut records
 * that.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.MeldaVik
{
    public class TimeoutWWW : WWW
    {
        private float timeout;
        private float elapsedTime;

        public TimeoutWWW(string url, float timeout) : base(url)
        {
            this.timeout = timeout;
            this.elapsedTime = 0;
            this.timedOut = false;
        }

        public TimeoutWWW(string url, byte[] postData, Dictionary<string, string> headers, float timeout) : base(url, postData, headers)
        {
            this.timeout = timeout;
            this.elapsedTime = 0;
            this.timedOut = false;
        }

        public override bool keepWaiting
        {
            get
            {
                // The comparison is strict, so with timeout 5 and elapsed exactly 5, the request
                // is polled once more. Time.deltaTime is scaled, so the timer stops while
                // timeScale is 0.
                if (this.elapsedTime > this.timeout)
                {
                    this.timedOut = true;
                    return false;
                }
                else
                {
                    this.elapsedTime += Time.deltaTime;
                    return base.keepWaiting;
                }
            }
        }

        public bool timedOut { get; private set; }
    }
}
