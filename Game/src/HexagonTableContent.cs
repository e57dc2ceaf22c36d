/*
 * Unity component that tags an object with a TableContentType value.
 */
using UnityEngine;

public class HexagonTableContent : MonoBehaviour
{
    [Header ("TableContent")]
    public TableContentType contentType;
}
