/*
 * Serializable record of one stamp's position, size, rotation, flip signs, sprite name and sibling
 * order, read back by StampManager into StampObject.SetLoadedValues. A null rotZ makes loading
 * rescale the saved size.
 */
using System;
using UnityEngine;

[Serializable]
public class StampSaveObject
{

    public float posX;
    public float posY;
    public float width;
    public float height;
    public float? rotZ;
    public float? flipX;
    public float? flipY;
    public string spriteName;
    public int sortingOrder;

    /// <summary>
    /// Takes non-nullable floats, so records built here always carry rotation and flips.
    /// </summary>
    public StampSaveObject(float posX, float posY, float width, float height, float rotZ, float flipX, float flipY, string spriteName, int sortingOrder)
    {
        this.posX = posX;
        this.width = width;
        this.posY = posY;
        this.height = height;
        this.rotZ = rotZ;
        this.flipX = flipX;
        this.flipY = flipY;
        this.spriteName = spriteName;
        this.sortingOrder = sortingOrder;
    }

    public StampSaveObject()
    {

    }
}
