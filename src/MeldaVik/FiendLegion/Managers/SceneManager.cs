/*
 * Loads scenes asynchronously behind an optional loading window. LoadScene closes the UI and
 * starts LoadSceneAsync, which holds back scene activation and fills the loading bar to full in
 * steps of 0.01 per frame. It then enters the scene directly in local play, or sends GameReady and
 * waits for a GameReady or GameOver message, both of which call ContinueLoading. EnterScene allows
 * activation, closes the window and clears nextScene, which is what blocks overlapping loads.
 * Initialize must run first, since it builds the window and installs the progress handler.
 */
using DigitalRuby.Tween;
using MeldaVik.AssetManagement;
using MeldaVik.Core;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using MeldaVik.UI;
using MeldaVik.Utility;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.Managers
{
    public partial class SceneManager : SingletonComponent<SceneManager>
    {
        public delegate void OnLoadingProgressChanged(float progress);

        /// <summary>
        /// Invoked by the CurLoadingProgress setter without a null check, so it has to be assigned
        /// in Initialize before any load with a window.
        /// </summary>
        public static OnLoadingProgressChanged OnLoadingProgressChangedHandler;

        private float curLoadingProgress;
        private float CurLoadingProgress
        {
            get { return curLoadingProgress; }
            set
            {
                curLoadingProgress = value;
                OnLoadingProgressChangedHandler(curLoadingProgress);
            }
        }

        private GameObject loadingWindow;
        private GameObject loadingBar;

        private AsyncOperation loadingOperation;

        /// <summary>
        /// JSON shape of the GameReady reply; JsonUtility fills ServerUnixTime by field name.
        /// </summary>
        private struct GameReadyReturn
        {
            public long ServerUnixTime;
        }

        /// <summary>
        /// Non-empty while a load is pending; EnterScene clears it.
        /// </summary>
        private string nextScene;

        public static SceneManager Instance
        {
            get { return _Instance; }
            set
            {
                _Instance = value;
            }
        }

        public void Initialize()
        {
            // The path uses SystemLanguage, which is always English, not the stored CurLanguage.
            loadingWindow = AssetManager.Instance.GetInstance(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_LoadingWindow), true);
            loadingBar = GameObjectHelper.GetChild(loadingWindow, "Loadingbar");

            OnLoadingProgressChangedHandler = new OnLoadingProgressChanged(OnProgressChanged);
            AddHandlers();
        }

        /// <summary>
        /// Window setup and the currentMap assignment happen before the pending-load check below,
        /// so they run even when the call is then rejected.
        /// </summary>
        public void LoadScene(string name, bool needLoadingWindow, int timeOut = -1)
        {
            if(needLoadingWindow)
            {
                Level nextLevel = loadingWindow.GetComponent<UILoadScreen>().Setup(name, timeOut);

                GameManager.currentMap = nextLevel;
            }

            if (!string.IsNullOrEmpty(nextScene))
            {
                Debug.LogError("Cannot load another scene while there is one loading.");
                return;
            }

            UIManager.Instance.CloseAll();
            UIManager.Instance.CleanUp();

            AppManager.AppState = AppState.Loading;

            StartCoroutine(LoadSceneAsync(name, needLoadingWindow));
        }

        private void AddHandlers()
        {
            // Subscribed once from Initialize; OnSceneLoaded then runs for every scene Unity
            // loads, not only those started here.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            NetworkManager.AddHandler(NetworkMessageType.GameReady, OnGameReady);
            NetworkManager.AddHandler(NetworkMessageType.GameOver, OnGameOver);
        }

        private void RemoveHandlers()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            NetworkManager.RemoveHandler(NetworkMessageType.GameReady, OnGameReady);
            NetworkManager.RemoveHandler(NetworkMessageType.GameOver, OnGameOver);
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Assets are cleaned up before other code is told through the message that the scene
            // is ready.
            AssetManager.CleanUp();

            MessageManager.AddMessage(new LoadSceneCompleteMessage(scene.name));
        }

        private IEnumerator LoadSceneAsync(string sceneName, bool needLoadingWindow)
        {
            nextScene = sceneName;

            loadingOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);

            // With activation held back, Unity's progress stops at 0.9, which is why the loop
            // below waits for 0.9 rather than 1.
            loadingOperation.allowSceneActivation = false;

            if (needLoadingWindow)
            {
                loadingWindow.GetComponent<UIWindow>().OnOpen();

                float startProgress = 0f;
                CurLoadingProgress = startProgress;

                float toProgress = startProgress;

                while (loadingOperation.progress < 0.9f)
                {
                    // The bar chases the real progress in steps of 0.01 per frame; a jump to 0.5
                    // takes about 50 frames, and the final climb from 0.9 to 1 about 10 more.
                    toProgress = startProgress + loadingOperation.progress;

                    while (CurLoadingProgress < toProgress)
                    {
                        CurLoadingProgress += 0.01f;
                        yield return null;
                    }

                    yield return null;
                }

                toProgress = 1f;

                while (CurLoadingProgress < toProgress)
                {
                    CurLoadingProgress += 0.01f;
                    yield return null;
                }

                if (GameManager.PlayType == PlayType.Local)
                {
                    StartCoroutine(EnterScene());
                }
                else
                {
                    // Online play waits here until the server answers with GameReady or GameOver,
                    // which calls ContinueLoading.
                    NetworkManager.SendNetWorkMessage(default(GameReadyInfo), NetworkMessageType.GameReady);
                }
            }
            else
            {
                // Without a window there is no bar and no server wait, even in online play.
                StartCoroutine(EnterScene());
            }
        }

        private void OnProgressChanged(float progress)
        {
            Image fill = GameObjectHelper.GetChildComponent<Image>(loadingBar, "fill");

            fill.fillAmount = progress;
        }

        private void OnGameReady(string data)
        {
            // The server time is stored before entering the scene.
            TimeManager.ServerUnixTime = JsonUtility.FromJson<GameReadyReturn>(data).ServerUnixTime;

            ContinueLoading();
        }

        private void OnGameOver(string data)
        {
            ContinueLoading();
        }

        /// <summary>
        /// Does nothing when no load is pending, so a GameOver arriving outside a load does not
        /// start EnterScene.
        /// </summary>
        public void ContinueLoading()
        {
            if (!string.IsNullOrEmpty(nextScene))
            {
                StartCoroutine(EnterScene());
            }
        }

        private IEnumerator EnterScene()
        {
            loadingOperation.allowSceneActivation = true;
            // Yielding the operation waits until activation and loading have finished.
            yield return loadingOperation;

            // OnClose is called even when the window was never opened because no loading window
            // was requested.
            loadingWindow.GetComponent<UIWindow>().OnClose();

            // Clearing this lets LoadScene accept the next request.
            nextScene = string.Empty;
        }
    }
}
