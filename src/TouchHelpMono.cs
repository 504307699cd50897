/*
 * Classifies touch input each frame into rotate, move or zoom and exposes the result and a
 * normalised drag vector through query methods. State is reset at the start of every Update, so
 * callers see only the current frame's gesture.
 */
using UnityEngine;

public class TouchHelpMono : MonoBehaviour
{
    public enum TwoTouch
    {
        None = 0,     
        One_move = 1, //单指旋转
        Two_move = 2, //二指带动视角移动
        Three_move = 3, //三指缩放
    }

    private Vector2 moveDir;
    private TwoTouch _twoTouch;
   
    private void Update()
    {
        UpdateDragAndScale();
    }


     
    private void UpdateDragAndScale()
    {
        moveDir = Vector2.zero;
        _twoTouch = TwoTouch.None;
        // One finger counts as rotation only after its Began frame; moveDir stays zero in this
        // mode.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            { 
                return;
            }
            if (touch.phase != TouchPhase.Began)
            {
                _twoTouch = TwoTouch.One_move;
            }
        }

        else if (Input.touchCount == 2 || Input.touchCount == 3)
        {
            Touch touch1 = Input.GetTouch(0);
            Touch touch2 = Input.GetTouch(1);
            if (touch1.phase == TouchPhase.Ended || touch1.phase == TouchPhase.Canceled 
                || touch2.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Canceled)
            { 
                return;
            }
            if (touch1.phase != TouchPhase.Began && touch2.phase != TouchPhase.Began)
            {
                // Uses the second finger's delta unless it is zero; e.g. a 54 px horizontal delta
                // on a 1080 px wide screen gives moveDir.x 0.05.
                Vector2 deltaPosition =(touch2.deltaPosition == Vector2.zero ?  touch1.deltaPosition : touch2.deltaPosition);
                moveDir.x = deltaPosition.x / Screen.width;
                moveDir.y = deltaPosition.y / Screen.height; 

                // Four or more touches leave the state at None.
                _twoTouch = Input.touchCount == 2 ? TwoTouch.Two_move : TwoTouch.Three_move;
            }
        }
    }

    public bool IsRotation()
    {
        return _twoTouch == TwoTouch.One_move;
    }

    public bool IsZoom()
    {
        return _twoTouch == TwoTouch.Three_move;
    }

    public bool IsMove()
    {
        return _twoTouch == TwoTouch.Two_move;
    } 
    public Vector2 GetMoveDir()
    {
        return moveDir;
    }
}
