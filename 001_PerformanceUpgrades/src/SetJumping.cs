/*
 * Marks a player or AI car as jumping, with _maxHeight, when it touches this object's collider.
 * The car's root tag picks one of two cached CollisionController slots. On the first contact, the
 * controller is looked up among the root's children and stored; later enter and stay contacts
 * reuse the cached one. Stay contacts never do the lookup, so they only act once an enter contact
 * has filled the slot.
 */
using UnityEngine;

public class SetJumping : MonoBehaviour {

    public float _maxHeight = 9.0f;
    private enum Type { PLAYER, OPPONENT, NULL };
    /// <summary>
    /// Indexed by (int)Type, so PLAYER is slot 0 and OPPONENT slot 1; NULL is never reached as an
    /// index because untagged roots return first.
    /// </summary>
    private CollisionController[] _collisionControllers = new CollisionController[2];

    #region MonoBehaviour Methods
    private void OnCollisionEnter(Collision col)
    {
        // The tag is read from the root, so a hit on any child collider of a car still counts.
        GameObject go = col.gameObject.transform.root.gameObject;
        Type type = Type.NULL;

        if (go.tag.Equals("Player")) {
            type = Type.PLAYER;
        } else if (go.tag.Equals("AI")) {
            type = Type.OPPONENT;
        } else {
            return;
        }

        if (type != Type.NULL) {
            if (_collisionControllers[(int)type] != null) {
                _collisionControllers[(int)type].SetJumping(true, _maxHeight);
            } else {
                CollisionController tempController = go.GetComponentInChildren<CollisionController>();
                if (tempController != null) {
                    tempController.SetJumping(true, _maxHeight);
                    _collisionControllers[(int)type] = tempController;
                }
            }
        }
    }

    private void OnCollisionStay(Collision col)
    {
        GameObject go = col.gameObject.transform.root.gameObject;
        Type type = Type.NULL;

        if (go.tag.Equals("Player")) {
            type = Type.PLAYER;
        } else if (go.tag.Equals("AI")) {
            type = Type.OPPONENT;
        } else {
            return;
        }

        if (type != Type.NULL) {
            if (_collisionControllers[(int)type] != null) {
                _collisionControllers[(int)type].SetJumping(true, _maxHeight);
            }
        }
    }
    #endregion
}
