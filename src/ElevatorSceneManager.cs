using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lives in the player's scene; the current level scene is reloaded additively, so the player's
/// scene stays loaded across a restart.
/// </summary>
public class ElevatorSceneManager : MonoBehaviour
{
    public static ElevatorSceneManager Instance { get; private set; }

    [Header("Level")]
    public string currentLevelScene;
    public Transform levelStartPoint;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Only this component is destroyed, not its GameObject.
            Destroy(this);
            return;
        }

        Instance = this;
    }

    public void ResetCurrentLevel()
    {
        ScreenEffectManager.Singleton.ResetManager();

        SceneManager.UnloadSceneAsync(currentLevelScene);
        SceneManager.LoadScene(currentLevelScene, LoadSceneMode.Additive);

        GameController.Singleton.playerMovement.transform.SetPositionAndRotation(levelStartPoint.position, levelStartPoint.rotation);
    }
}
