using UnityEngine;
using UnityEngine.UI;

namespace _Project.Scripts
{
    public class ColorChanger : MonoBehaviour
    {
        private Coroutine coroutine;
        private Image image;

        [SerializeField] private GameObject target;
        private Color prevColor;
        [SerializeField] private float TimeForChange;
        [SerializeField] private bool isStarted = false;
        private bool isWorking = false;
        [SerializeField] private bool isLooped = false;

        private void Start()
        {
            // Target must carry an Image; the starting colour is saved as the colour to restore.
            image = target.GetComponent<Image>();
            prevColor = image.color;
        }

        void Update()
        {
            // Setting isStarted in the inspector triggers one run; it is ignored while a run is
            // active.
            if (isStarted && !isWorking) {

                isStarted = false;
                isWorking = true;
                coroutine = StartCoroutine(ColorCoroutine());

            }
        }

        private System.Collections.IEnumerator ColorCoroutine()
        {
            do
            {
                float elapsedTime = 0f;


                // Fades to fully transparent over TimeForChange seconds, then back; a zero time
                // skips both loops.
                while (elapsedTime < TimeForChange)
                {
                    // Time is added after the colour here but before it in the fade-in, so the
                    // fade-in ends exactly on prevColor.
                    image.color = Color.Lerp(prevColor, Color.clear, elapsedTime / TimeForChange);
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }

                elapsedTime = 0f;

                while (elapsedTime < TimeForChange)
                {
                    elapsedTime += Time.deltaTime;
                    image.color = Color.Lerp(Color.clear, prevColor, elapsedTime / TimeForChange);
                    yield return null;
                }

                // With no fade time neither loop yields, so the pass waits a frame and a looped
                // run does not freeze the game.
                if (TimeForChange <= 0f)
                {
                    yield return null;
                }
            } while (isLooped);

            // Cleared only when the run ends, so with isLooped set Update starts no second
            // coroutine alongside this one.
            coroutine = null;
            isWorking = false;
        }
    }
}
