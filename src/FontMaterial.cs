/// <summary>A text's material: Normal, or Outline while the text is in edit mode.</summary>
public enum FontMaterial
{
    Normal,
    Outline
}
