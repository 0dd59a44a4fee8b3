/*
 * Groups the IRaceBlock components beneath it, initializing each child and giving it the group's
 * IndexBlock. Its own geometry methods return zero vectors, no drift and no speed limit.
 */
using UnityEngine;

public class BlockGroup : IRaceBlock {
    public IRaceBlock[] children;

    public enum GroupType { jump, cross};
    public GroupType groupType;
    public bool containsJump;

    public override void Init()
    {
        y = transform.position.y;
        // GetComponentsInChildren also returns this component, so the array is one slot smaller.
        // That count holds only while this is the sole IRaceBlock on its own object, since the
        // loop skips every block there.
        IRaceBlock[] b = GetComponentsInChildren<IRaceBlock> ();
        children = new IRaceBlock[b.Length-1]; //the first is the parent
        int cont = 0;
        foreach (IRaceBlock block in b) {
            if ( block.gameObject != gameObject ) {
                block.Init();
                // This is assigned after the child's Init, so Init still sees the child's previous
                // IndexBlock.
                block.IndexBlock = this.IndexBlock;
                children[cont] = block;
                cont++;
            }
        }
    }

    public IRaceBlock[] GetBlocks () {
        return children;
    }

    public override Vector3 GetDirection (Car car) {
        return Vector3.zero;
    }

    public override Vector3 GetPosition (Car car) {
        return Vector3.zero;
    }

    public override bool IsInMaxSpeed (Car car, bool futureCheck = true) {
        return true;
    }

    public override blockType GetBlockType () {
        return blockType.group;
    }

    public override void OnEnteredInBlock (Car car) {
        ;
    }

    public override float GetDriftAmount (Car car) {
        return 0;
    }

    #region implemented abstract members of IRaceBlock
    public override Vector3[] GetLinesStart ()
    {
        return lineStart;
    }
    #endregion


}
