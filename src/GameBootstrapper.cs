using UnityEngine;

public class GameBootstrapper : MonoBehaviour
{
    void Awake()
    {
        // Отключаем вертикальную синхронизацию, чтобы FPS не лимитировался герцовкой монитора (например 60 FPS)
        QualitySettings.vSyncCount = 0;

        // Устанавливаем кастомный FPS таргет. Для комфортной физики CS в UXR лучше 90 или 120. Я поставил 300 для чистого "флекса".
        Application.targetFrameRate = 300;

        // Делаем игру полноэкранной и уводим в exclusive fullscreen для максимальной производительности
        Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
    }
}
