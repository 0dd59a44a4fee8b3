using UnityEngine;

public class CrossStraightBlock : StraightBlock {
    // Only used in start grid

    public override blockType GetBlockType () {
        return blockType.cross;
    }
}
