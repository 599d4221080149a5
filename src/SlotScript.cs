/*
 * Lets the player drag a piece with the mouse and drop it on a board cell tagged "Player", which
 * hands the piece to BroadGame.UpCell; otherwise the piece slides back.
 */
using UnityEngine;

public class SlotScript : MonoBehaviour
{
    private Vector3 beginPosition = new Vector3();
    public GameObject target = null;
    public Data.Types type ;
    public int level ;
    GameObject cell;

    void OnMouseDown()
    {
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // z is forced to 0 so the piece stays at depth 0 whatever the camera's distance.
        mousePosition.z = 0;
        transform.position = mousePosition;
        // The return point is the parent's position, read at press time after the piece has
        // already jumped to the pointer.
        beginPosition = transform.parent.transform.position;
    }

    void OnMouseDrag()
    {
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePosition.z = 0;
        transform.position = mousePosition;
    }

    void OnMouseUp()
    {
        // cell holds the last "Player"-tagged collider entered and is cleared on exit, so
        // releasing away from a cell animates the piece back.
        if (cell != null)
        {
            BroadGame.instance.UpCell(cell, gameObject);
            cell = null;
        }
        else
        {
            BackToBegin();
        }
    }

    public void BackToBegin()
    {
        // iTween moves the piece back over 0.5 seconds.
        iTween.MoveTo(gameObject, beginPosition, 0.5f);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            cell = other.gameObject;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            cell = null;
        }
    }
}
