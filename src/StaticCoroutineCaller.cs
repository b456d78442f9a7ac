/*
 * Empty component subclass; declares no fields, methods or behaviour of its own.
 */
using UnityEngine;

public class StaticCoroutineCaller : MonoBehaviour
{

}
