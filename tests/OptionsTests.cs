/*
 * Drives the options window and the friend notifications, through clicks and posted server
 * messages, and checks the engine settings and counters they change. The options test restores
 * quality, resolution and both volumes in finally and confirms. It then checks that the window
 * closed at 1920 width with full volume. The friend test posts Friend and FriendList JSON with
 * Game.Post and reads the popup text, the Social badge and the answer popups.
 */
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MeldaVik.Tests
{
    public class OptionsTests
    {
        private const string O = Game.Menu + "/UIOptionWindow/";
        private const string Popup = "Managers/BaseUI/P_FriendPopup(Clone)";

        /// <summary>
        /// Opens the dropdown and clicks its entry at index item in the list it spawns.
        /// </summary>
        private static void Choose(string dropdown, int item)
        {
            Game.Do("click " + O + dropdown);
            Game.Do("click " + O + dropdown + "/DropdownList/Item" + item);
        }

        [Fact]
        public void OptionsApplyQualityResolutionScreenAndVolume()
        {
            Game.Start();
            int quality = QualitySettings.GetQualityLevel();
            bool fullScreen = Screen.fullScreen;
            Game.Do("click " + Game.Menu + "/Buttons/Options");
            try
            {
                Choose("Quality", 0);
                Assert.Equal(0, QualitySettings.GetQualityLevel());
                Choose("Resolution", 0);
                // Entry 0 of the resolution list is 1280×720.
                Assert.Equal(1280, Screen.width);
                Assert.Equal(720, Screen.height);

                // Volume in per cent of the slider, where it is pressed.
                Game.Do("click " + O + "Music/Background");
                Assert.Equal("50%", Game.Text(O + "Music/Value"));
                // The 50% on the label maps to a listener volume of 0.5.
                Assert.Equal(0.5f, AudioListener.volume);
                // The sound effects' volume is their own: the music's stays.
                Game.Do("click " + O + "Sound/Label");
                Assert.Equal("0%", Game.Text(O + "Sound/Value"));
                Assert.Equal(0f, SoundManager.Volume);
                Assert.Equal(0.5f, AudioListener.volume);
                // Setting the slider directly, on its 0–100 scale, updates the label without a
                // click.
                GameObject.Find(O + "Music").GetComponent<Slider>().value = 30;
                Assert.Equal("30%", Game.Text(O + "Music/Value"));

                Game.Do("click " + O + "FullScreen");
                Assert.Equal(!fullScreen, Screen.fullScreen);
                // The Check child exists only while the toggle is on.
                Assert.Equal(!fullScreen, GameObject.Find(O + "FullScreen/Check") != null);
                Game.Do("click " + O + "FullScreen");
                Assert.Equal(fullScreen, Screen.fullScreen);
                int sleep = Screen.sleepTimeout;
                Game.Do("click " + O + "SleepTimeout");
                Assert.NotEqual(sleep, Screen.sleepTimeout);
                // The sleep toggle switches to or from NeverSleep, and the check mark shows only
                // for NeverSleep.
                Assert.Equal(Screen.sleepTimeout == SleepTimeout.NeverSleep, GameObject.Find(O + "SleepTimeout/Check") != null);
                Game.Do("click " + O + "SleepTimeout");
                Assert.Equal(sleep, Screen.sleepTimeout);
            }
            finally
            {
                Choose("Quality", quality);
                // Entry 2 restores the 1920-wide resolution checked after the window closes.
                Choose("Resolution", 2);
                // Clicking each value label sets that volume back to full, as the checks after
                // Confirm show.
                Game.Do("click " + O + "Music/Value");
                Game.Do("click " + O + "Sound/Value");
                Game.Do("click " + O + "Confirm");
            }
            Assert.Null(GameObject.Find(O));
            Assert.Equal(1920, Screen.width);
            Assert.Equal(1f, AudioListener.volume);
            Assert.Equal(1f, SoundManager.Volume);
        }

        [Fact]
        public void FriendAlertsAndRequestListsAreCountedAndClearedAndAnswersShown()
        {
            Game.Start();
            SocialManager social = GameObject.Find("Social").GetComponent<SocialManager>();
            // The starting count, since earlier alerts may already be counted.
            int count = social.Notifications;
            // Code 3 is a friend request: it shows a popup with a Decline answer and raises the
            // badge by one.
            Game.Post(NetworkMessageType.Friend, "{\"Code\":3,\"FriendID\":77,\"Name\":\"Ann\"}");
            Assert.Equal("Ann wants to be your friend.", Game.Text(Popup + "/Box/Message"));
            Assert.NotNull(GameObject.Find(Popup + "/Box/Answer/Decline"));
            Assert.Contains("Notification\n      Value \"" + (count + 1) + "\"", Game.Do("show Social"));

            // Code 1, an online alert, replaces the popup message but leaves the count unchanged.
            Game.Post(NetworkMessageType.Friend, "{\"Code\":1,\"FriendID\":78,\"Name\":\"Bob\"}");
            Assert.Equal("Bob is online.", Game.Text(Popup + "/Box/Message"));
            Assert.Equal(count + 1, social.Notifications);
            Game.Do("click " + Popup + "/Box/Close");
            Assert.Null(GameObject.Find(Popup));

            Game.Post(NetworkMessageType.FriendList, "{\"Code\":1,\"RequestData\":[{\"Code\":3,\"FriendID\":77,\"Name\":\"Ann\"},{\"Code\":3,\"FriendID\":79,\"Name\":\"Cid\"}]}");
            // Both request entries are counted, including the one repeating an earlier request's
            // id, so count+1 becomes count+3.
            Assert.Equal(count + 3, social.Notifications);
            // Code 2 with an empty list resets the count to 0 and removes the badge.
            Game.Post(NetworkMessageType.FriendList, "{\"Code\":2,\"RequestData\":[]}");
            Assert.Equal(0, social.Notifications);
            Assert.DoesNotContain("Notification", Game.Do("show Social"));

            // Codes 11 and −1 are replies, shown in the answer popup and not as friend alerts.
            Game.Post(NetworkMessageType.Friend, "{\"Code\":11,\"FriendID\":77,\"Name\":\"Ann\"}");
            Assert.Equal("A friend request has been sent to Ann.", Game.Answer());
            Game.Post(NetworkMessageType.Friend, "{\"Code\":-1,\"FriendID\":0,\"Name\":\"Nobody\"}");
            Assert.Equal("The specified player could not be found.", Game.Answer());
        }
    }
}
