/*
 * Each frame, scales the target toward hoverScale while the pointer is over this object, and back
 * toward normalScale otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LifelineHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RectTransform target;
    public Vector3 normalScale = Vector3.one;
    public Vector3 hoverScale = new Vector3(1.1f, 1.1f, 1f);
    public float speed = 8f;

    private bool hovering = false;

    void Update()
    {
        if (target != null)
        {
            Vector3 targetScale = hovering ? hoverScale : normalScale;
            // Each frame closes a deltaTime*speed share of the remaining gap, about 8/60 ≈ 0.13 at
            // 60 fps, so the scale eases in rather than snapping.
            target.localScale = Vector3.Lerp(target.localScale, targetScale, Time.deltaTime * speed);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovering = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovering = false;
    }
}
