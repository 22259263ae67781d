using UnityEngine;

namespace Falcon.Utilities
{
    public class SetPhysicsSpeed : MonoBehaviour
    {
        public Vector3 velocity;
        public bool Constant;
        
        private Rigidbody rigid;

        void Start()
        {
            rigid = GetComponent<Rigidbody>();
            rigid.velocity = velocity;
        }

        /// <summary>
        /// When Constant is set, reassigned every physics step, so forces and collisions cannot
        /// change the velocity.
        /// </summary>
        void FixedUpdate()
        {
            if (Constant)
                rigid.velocity = velocity;
        }
    }
}
