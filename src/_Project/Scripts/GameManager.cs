/*
 * Empty MonoBehaviour: Start and Update have no bodies, so it adds no behaviour.
 */
using UnityEngine;

namespace _Project.Scripts
{
    public class GameManager : MonoBehaviour
    {

        void Start()
        {

        }

        void Update()
        {

        }
    }

}
