// Stands in for the ready-made animated third-person character controller that Unity projects
// import, which can't be had here. There is no animation: it turns and moves the transform.
using UnityEngine;

public class ThirdPersonCharacter : MonoBehaviour
{
    // Crouch and jump change nothing here.
    public void Move(Vector3 move, bool crouch, bool jump)
    {
        Vector3 heading = new Vector3(move.x, 0.0f, move.z);
        if (heading.sqrMagnitude > 0.0f)
        {
            transform.forward = heading.normalized;
        }
        transform.position += move * Time.deltaTime;
    }
}
