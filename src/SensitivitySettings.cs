/*
 * Keeps a slider and a text field showing one mouse sensitivity value. The value is stored in
 * PlayerPrefs and passed to the player controller. Start sets the slider range, loads the saved
 * value (or defaultSens if none is stored), fills both widgets without firing their events,
 * applies the value, and only then subscribes. After that, an edit in either widget updates the
 * other silently, then applies and saves the new value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Globalization;

public class SensitivitySettings : MonoBehaviour
{
    [Header("UI элементы")]
    [SerializeField] private Slider sensSlider;
    [SerializeField] private TMP_InputField sensInputField;

    [Header("Границы чувствительности")]
    [SerializeField] private float minSens = 0.01f;
    [SerializeField] private float maxSens = 1.0f;
    [SerializeField] private float defaultSens = 0.1f;

    [Header("Ссылка на игрока")]
    [SerializeField] private PlayerController playerController;

    /// <summary>
    /// PlayerController.Awake reads the same "MouseSensitivity" key, so both must stay identical
    /// for a saved value to reach the player on load.
    /// </summary>
    private const string SensPrefKey = "MouseSensitivity";

    private void Start()
    {
        // Настраиваем границы для слайдера
        sensSlider.minValue = minSens;
        sensSlider.maxValue = maxSens;

        // Загружаем сохраненную чувствительность из LocalStorage (PlayerPrefs)
        float savedSens = PlayerPrefs.GetFloat(SensPrefKey, defaultSens);

        // Устанавливаем значения в UI без вызова лишних событий
        sensSlider.SetValueWithoutNotify(savedSens);
        // F3 with the invariant culture always writes a dot, e.g. 0.1 shows as "0.100", so
        // OnInputChanged can parse it back.
        sensInputField.SetTextWithoutNotify(savedSens.ToString("F3", CultureInfo.InvariantCulture));

        // Немедленно применяем к игроку при запуске игры
        ApplySensitivity(savedSens);

        // Подписываемся на события UI
        sensSlider.onValueChanged.AddListener(OnSliderChanged);
        // Listeners are added after the initial values are set. onEndEdit fires when typing
        // finishes, not on each keystroke.
        sensInputField.onEndEdit.AddListener(OnInputChanged);
    }

    private void OnSliderChanged(float value)
    {
        sensInputField.SetTextWithoutNotify(value.ToString("F3", CultureInfo.InvariantCulture));
        ApplySensitivity(value);
    }

    private void OnInputChanged(string text)
    {
        // Заменяем запятые на точки для корректного парсинга English/Russian видов чисел
        text = text.Replace(',', '.');

        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
        {
            // Typed values are forced into range; with the default bounds, 5 becomes 1.0 and the
            // field is rewritten as "1.000".
            float clampedValue = Mathf.Clamp(value, minSens, maxSens);
            sensSlider.SetValueWithoutNotify(clampedValue);
            sensInputField.SetTextWithoutNotify(clampedValue.ToString("F3", CultureInfo.InvariantCulture));
            ApplySensitivity(clampedValue);
        }
        else
        {
            // Unparseable text is discarded and the field falls back to the slider's current
            // value.
            sensInputField.SetTextWithoutNotify(sensSlider.value.ToString("F3", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// The player is updated only if one is assigned, but the value is saved either way, so a
    /// missing reference still takes effect on the next load.
    /// </summary>
    private void ApplySensitivity(float value)
    {
        if (playerController != null)
        {
            playerController.SetSensitivity(value);
        }

        PlayerPrefs.SetFloat(SensPrefKey, value);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Detaches both handlers added in Start.
    /// </summary>
    private void OnDestroy()
    {
        sensSlider.onValueChanged.RemoveListener(OnSliderChanged);
        sensInputField.onEndEdit.RemoveListener(OnInputChanged);
    }
}
