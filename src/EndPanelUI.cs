/*
 * Connects an end-of-game panel's reset and back-to-menu buttons to a GameManager, either assigned
 * in the Inspector or found in the scene. Awake fills in missing references, OnEnable binds the
 * click handlers and OnDisable removes them, so the handlers are attached only while the panel is
 * active. Each click handler checks for a GameManager and logs an error instead of calling it when
 * none is found.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndPanelUI : MonoBehaviour
{
    [Header("Auto Find")]
    [SerializeField] private bool autoFindGameManager = true;

    [Header("Refs (optional)")]
    [SerializeField] private GameManager gameManager;

    [Header("Buttons")]
    [SerializeField] private Button resetButton;
    [SerializeField] private Button backToMenuButton;

    private void Awake()
    {
        if (resetButton == null)
        {
            // The true argument includes inactive children, and the first Button found under this
            // object in hierarchy order is taken.
            resetButton = GetComponentInChildren<Button>(true);
        }

        if (autoFindGameManager && gameManager == null)
        {
            gameManager = FindAnyObjectByType<GameManager>();
        }
    }

    private void OnEnable()
    {
        BindButtons();
    }

    private void OnDisable()
    {
        UnbindButtons();
    }

    private void BindButtons()
    {
        // Repeats the lookup from Awake, so a GameManager that was absent then but exists when the
        // panel is re-enabled is still found.
        if (autoFindGameManager && gameManager == null)
            gameManager = FindAnyObjectByType<GameManager>();

        if (resetButton != null)
        {
            // Removing before adding leaves exactly one listener even if BindButtons runs twice
            // without an unbind in between.
            resetButton.onClick.RemoveListener(OnResetClicked);
            resetButton.onClick.AddListener(OnResetClicked);
        }
        else
        {
            Debug.LogWarning($"[EndPanelUI] resetButton is null on {name}");
        }

        // The back-to-menu button is optional: unlike the reset button, no warning is logged when
        // it is missing.
        if (backToMenuButton != null)
        {
            backToMenuButton.onClick.RemoveListener(OnBackToMenuClicked);
            backToMenuButton.onClick.AddListener(OnBackToMenuClicked);
        }
    }

    private void UnbindButtons()
    {
        if (resetButton != null)
        {
            resetButton.onClick.RemoveListener(OnResetClicked);
        }

        if (backToMenuButton != null)
        {
            backToMenuButton.onClick.RemoveListener(OnBackToMenuClicked);
        }
    }

    private void OnResetClicked()
    {
        if (gameManager == null)
        {
            Debug.LogError("[EndPanelUI] GameManager not found. Cannot RestartGame().");
            return;
        }

        gameManager.RestartGame();
    }

    private void OnBackToMenuClicked()
    {
        if (gameManager == null)
        {
            Debug.LogError("[EndPanelUI] GameManager not found. Cannot BackToMenu().");
            return;
        }

        gameManager.BackToMenu();
    }
}
