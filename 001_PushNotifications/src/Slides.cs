/*
 * Cycles through a set of UI images. Each slide stays fully shown for slideTime seconds and fades
 * out over transitionTime, then the next slide is activated and fades in, wrapping back to the
 * first after the last.
 */
using UnityEngine;
using UnityEngine.UI;

public class Slides: MonoBehaviour
{
    private enum State
    {
        Idle,
        Show,
        Hide
    }

    public float slideTime = 5;                                                                            // time a slide stays visible
    public float transitionTime = 0.5f;                                                                     // for hide or show
    public Image[] slides;

    private int currentSlide = 0;

    private State state = State.Idle;                                       // current state
    private float time = 0;                                                 // time in current state

    private void Awake()
    {
        // Starts at 1 so that only the first slide is active at the start.
        for(int i = 1; i < slides.Length; i++)
        {
            slides[i].gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        time += Time.deltaTime;
        switch (state)
        {
            // Idle runs first, so the first slide is shown at whatever alpha it starts with until
            // its first fade-out.
            case State.Idle:
                if (time >= slideTime)
                {
                    time = 0;
                    state = State.Hide;
                }
                break;
            case State.Show:
                float alpha;
                if (time >= transitionTime)
                {
                    alpha = 1;
                    state = State.Idle;
                    time = 0;
                }
                else
                {
                    // Halfway through a 0.5 s transition, 0.25 / 0.5 gives alpha 0.5.
                    alpha = time / transitionTime;
                }

                Color color = slides[currentSlide].color;
                slides[currentSlide].color = new Color(color.r, color.g, color.b, alpha);
                break;
            case State.Hide:
                if (time >= transitionTime)
                {
                    // This alpha of 0 is applied after currentSlide has moved on, so the newly
                    // shown slide starts fully transparent before Show fades it in.
                    alpha = 0;
                    state = State.Show;
                    // swtich to next slide
                    slides[currentSlide].gameObject.SetActive(false);
                    // With three slides, index 2 becomes 3 % 3 = 0, returning to the first slide.
                    currentSlide = ++currentSlide % slides.Length;
                    slides[currentSlide].gameObject.SetActive(true);
                    time = 0;
                }
                else
                {
                    alpha = 1 - time / transitionTime;
                }

                Color color2 = slides[currentSlide].color;
                slides[currentSlide].color = new Color(color2.r, color2.g, color2.b, alpha);
                break;
        }
    }
}
