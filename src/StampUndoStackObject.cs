/*
 * Bundles one stamp's placement state (position, container scale and size, flip, previous Z
 * rotation and sort order) into a single value type.
 */
using UnityEngine;
using UnityEngine.UI;

public struct StampUndoStackObject {
    public Vector3 position;
    public Vector3 containerScale;
    public Vector2 containerSize;
    public Vector3 flipXY;
    public float prevRotationZ;
    public int sortOrder;

    /// <summary>
    /// Copies each parameter into its matching field. Because this is a struct, assigning an
    /// instance copies all six fields, so later copies don't change one another.
    /// </summary>
    public StampUndoStackObject(Vector3 pPosition, Vector3 pContainerScale, Vector2 pContainerSize, Vector3 pFlipXY, float pPrevRotationZ, int pSortOrder) {
        this.position = pPosition;
        this.containerScale = pContainerScale;
        this.containerSize = pContainerSize;
        this.flipXY = pFlipXY;
        this.prevRotationZ = pPrevRotationZ;
        this.sortOrder = pSortOrder;
    }
}
