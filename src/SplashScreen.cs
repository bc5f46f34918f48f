/*
 * Shows a timed sequence of splash images, then loads the configured scene; several keys and mouse
 * clicks load it at once. With an Interval of 2 seconds, the first logo fades in and out over 4
 * seconds and the next two images over the following 4. The game image then fades in and holds for
 * 4, and the mask fades in over the last 2, with loading at 14 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashScreen : MonoBehaviour
{
    public float Interval;

    public Image Mask;
    public Image CompanyImage;
    public Image UnityImage;
    public Image SteamImage;
    public Image GameImage;

    public string loadlevel;

    IEnumerator Start()
    {
        // Starting every image transparent lets each cross fade run up from zero.
        CompanyImage.canvasRenderer.SetAlpha(0.0f);
        UnityImage.canvasRenderer.SetAlpha(0.0f);
        SteamImage.canvasRenderer.SetAlpha(0.0f);
        GameImage.canvasRenderer.SetAlpha(0.0f);
        Mask.canvasRenderer.SetAlpha(0.0f);

        FadeIn(CompanyImage);
        yield return new WaitForSeconds(Interval);
        FadeOut(CompanyImage);
        yield return new WaitForSeconds(Interval);
        FadeIn(UnityImage);
        FadeIn(SteamImage);
        yield return new WaitForSeconds(Interval);
        FadeOut(UnityImage);
        FadeOut(SteamImage);
        yield return new WaitForSeconds(Interval);
        FadeIn(GameImage);
        yield return new WaitForSeconds(Interval);
        yield return new WaitForSeconds(Interval);
        Mask.gameObject.SetActive(true);
        FadeIn(Mask);
        yield return new WaitForSeconds(Interval);
        SceneManager.LoadScene(loadlevel);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            SceneManager.LoadScene(loadlevel);
        }
    }

    void FadeIn(Image image)
    {
        // The fade takes Interval seconds and follows scaled time, matching the WaitForSeconds
        // steps.
        image.CrossFadeAlpha(1f, Interval, false);
    }

    void FadeOut(Image image)
    {
        image.CrossFadeAlpha(0f, Interval, false);
    }
}
