using UnityEngine;

// ===========================================================================
//
// CREDITS PANEL
//
// ===========================================================================
// This class controls the roll of the UIScroll content
// based on the elements size
// ===========================================================================
public class CreditsPanel : FinderBaseClass {

    #region VAR

    private GameObject _containerScroll;
    private UIScrollView _scrollWindow;

    private Bounds _containerBounds;

    private float _pivotPoint;

    private Vector3 _startPosition;

    public UILabel versionlabel;

    private float _speed = 50f;
    private float _tollerance = -20f;

    #endregion

    #region PUBLIC METHODS
    
    #endregion

    #region INTERNAL METHODS
    
    /// <summary>
    /// Assign GameObject elements
    /// </summary>
    private void Awake () {
        _containerScroll = getGO("ScrollView/Container");
        _scrollWindow = getGO("ScrollView").GetComponent<UIScrollView>();
        versionlabel.text = "Version " + Client.GetVersionApp();
    }

    /// <summary>
    /// Configure the bounds and compute pivot
    /// </summary>
    private void Start () {
        _containerBounds = NGUIMath.CalculateRelativeWidgetBounds(_containerScroll.transform);
        _startPosition = _containerScroll.transform.localPosition;
        _CatchPivotPoint();
    }

    /// <summary>
    /// Update content position
    /// </summary>
    private void Update () {
        // The content rises by _speed units per second, independent of frame rate.
        _containerScroll.transform.localPosition += Vector3.up * Time.deltaTime * _speed;
        _CheckRoll();
    }

    /// <summary>
    /// Check if move content to the front when hit opposite direction
    /// </summary>
    private void _CheckRoll () {
        // _pivotPoint is the lowest child bottom edge, so this tracks the bottom of the content.
        var containerY = _pivotPoint + _startPosition.y + _containerScroll.transform.localPosition.y;

        // Once the bottom of the content passes the window top, it is sent back below the start.
        // E.g. a start y of 0 with a window max y of 300 resets it to y -600.
        if (containerY > _scrollWindow.bounds.max.y) {
            _containerScroll.transform.localPosition = _startPosition - (Vector3.up * _scrollWindow.bounds.max.y) * 2;
        }
    }

    /// <summary>
    /// Catch y position to make the repositioning
    /// </summary>
    private void _CatchPivotPoint () {
        // Any child bottom edge replaces this starting value. With no children it stays 1000000.
        var pivotPosY = 1000000f;

        for (var i = 0; i < _containerScroll.transform.childCount; i++) {
            // Every child needs a UIWidget. height is an int, so the halving truncates, e.g. a
            // height of 25 gives 12.
            if (_containerScroll.transform.GetChild(i).localPosition.y - _containerScroll.transform.GetChild(i).GetComponent<UIWidget>().height / 2 < pivotPosY) {
                pivotPosY = _containerScroll.transform.GetChild(i).localPosition.y - _containerScroll.transform.GetChild(i).GetComponent<UIWidget>().height / 2;
            }
        }
        _pivotPoint = pivotPosY;
    }

    #endregion
}
