using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swaps a button's image between its normal and its active sprite, for a while or until set back.
/// </summary>
public class SpriteSwap : MonoBehaviour
{
    [SerializeField]
    private Image image;

    [SerializeField]
    private Sprite normalSprite;

    [SerializeField]
    private Sprite activeSprite;

    public void SetActive(bool active)
    {
        image.sprite = active ? activeSprite : normalSprite;
    }

    public IEnumerator SetActiveSomeFrames(int frames)
    {
        SetActive(true);
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }
        SetActive(false);
    }
}
