/// <summary>The active tool on the canvas; mandala is the pencil of the mandala creator.</summary>
public enum DrawingModes
{
    fill,
    line,
    eraser,
    stamp,
    text,
    mandala
}
