using UnityEngine;

/// <summary>
/// The select bars under the canvas (colorbar, erasebar, stampbar, fontbar ...): DoShowBar shows the
/// bar of that name and hides the others.
/// </summary>
public class ShowSelectBar : MonoBehaviour
{
    [SerializeField]
    private GameObject[] bars;

    public void DoShowBar(string barName)
    {
        foreach (GameObject bar in bars)
        {
            bar.SetActive(bar.name == barName);
        }
    }
}
