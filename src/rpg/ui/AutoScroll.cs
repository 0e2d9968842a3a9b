using UnityEngine;
using UnityEngine.UI;


namespace rpg.ui {

/// <summary>
/// Помошник в управлении страницей со скроллом контента.
/// </summary>
public class AutoScroll {
    public float upScrollBound { set { m_upBound = Mathf.Clamp01(value); } }
    public float downScrollBound { set { m_downBound = Mathf.Clamp01(value); } }

    ScrollRect m_scrollRect;
    float m_scrollBound;
    const float SPEED = 10.0f;
    bool m_onScroll;
    float m_desiredAnchorPos;
    float m_upBound = 1.0f;
    float m_downBound;

    bool m_enableAutoscroll;

    Transform m_currentAutoscroll;

    /// <param name="upBound">
    /// Ранее просматриваемая область скролла по y позиции относительно элемента {viewSize * upBound}
    /// </param>
    /// <param name="downBound">
    /// Ранее просматриваемая область скролла по y позиции относительно элемента {viewSize * (1.0f - downBound)}
    /// </param>
    /// <param name="autoScroll">
    /// Переводить ли страницу в момент включения элемента в область видимости.
    /// </param>
    public void Init(ScrollRect scrollRect, float upBound = 0.0f, float downBound = 1.0f, bool autoScroll = false) {
        m_scrollRect = scrollRect;
        upScrollBound = upBound;
        downScrollBound = downBound;

        m_enableAutoscroll = autoScroll;
    }

    /// <summary>
    /// Включить/выключить мол.перемещение экрана при смене элемента.
    /// </summary>
    public void SetAutoScroll(bool enable) {
        m_enableAutoscroll = enable;
    }

    /// <summary>
    /// Устанавливает позицию страницы, запрещает молчаливый скролинг.
    /// Скрол выполняется все кадры в установленное анимация.
    /// </summary>
    /// <param name="pos">Позиция скрола. [0.0 ; 1.0]</param>
    public void SetScrollPos(float pos) {
        m_enableAutoscroll = false;
        SetScrollPosInt(pos);
    }

    /// <summary>
    /// Перемещается к положению элемента, 
    /// </summary>
    /// <param name="element">Элемент на странице.</param>
    public void ScrollTo(Transform element) {
        m_enableAutoscroll = false;
        ScrollToInt(element);
    }

    void SetScrollPosInt(float pos) {
        // Normalized position: 1 is the top of the content, 0 the bottom.
        m_desiredAnchorPos = Mathf.Clamp01(pos);
        m_onScroll = true;
    }

    void ScrollToInt(Transform element) {
        if (!element) {
            return;
        }

        // Убедимся что все просчитано.
        Canvas.ForceUpdateCanvases();

        // Находятся в одной системе координат.
        var viewCorners = new Vector3[4];
        m_scrollRect.viewport.GetWorldCorners(viewCorners);

        var contentCorners = new Vector3[4];
        m_scrollRect.content.GetWorldCorners(contentCorners);

        var viewSize = Mathf.Abs(viewCorners[1].y - viewCorners[0].y);
        var contentHeight = Mathf.Abs(contentCorners[1].y - contentCorners[0].y);
        // How far the content's top edge is above the viewport's top edge.
        var originalContentTopSide = contentCorners[1].y - viewCorners[1].y;

        var elementSide = element.position.y;
        var viewTopSide = viewCorners[1].y;
        var viewBottomSide = viewCorners[0].y;

        // Разворачиваем границы согдасно желаемой зоне комфорта.
        viewTopSide -= viewSize * (m_upBound);
        viewBottomSide += viewSize * (1.0f - m_downBound);

        if (elementSide > viewTopSide) {
            var offset = viewTopSide - elementSide;
            originalContentTopSide += offset;

            // Converts the top offset into a normalized position; if the content is no taller than
            // the view, this divides by zero or flips the sign.
            var scrollViewAnchorPosition01 = 1.0f - originalContentTopSide / (contentHeight - viewSize);
            SetScrollPosInt(scrollViewAnchorPosition01);
        } else if (elementSide < viewBottomSide) {
            var offset = viewBottomSide-elementSide;
            originalContentTopSide += offset;

            var scrollViewAnchorPosition01 = 1.0f - originalContentTopSide / (contentHeight - viewSize);
            SetScrollPosInt(scrollViewAnchorPosition01);
        } 
    }

    public void Update(float dt) {
        // Перемещение к новой позиции (в случае ее изменения).
        if (m_enableAutoscroll) {
            // Follows the current navigation selection only when it lies inside this ScrollRect,
            // and only when the selection changes.
            var selectable = NavigationBuilder.selected;
            if (selectable && 
                selectable.transform != m_currentAutoscroll && 
                selectable.transform.GetComponentInParent<ScrollRect>() == m_scrollRect) {
                m_currentAutoscroll = selectable.transform;
                ScrollToInt(m_currentAutoscroll);
            }
        }

        // Плавная интерполяция до цели.
        if (!m_onScroll) {
            return;
        }

        var currPos = m_scrollRect.verticalNormalizedPosition;
        const float EPSILON = 0.001f;
        if (Mathf.Abs(currPos - m_desiredAnchorPos) < EPSILON) {
            m_onScroll = false;
            return;
        }

        var multiplier = SPEED * dt;
        // Moves a SPEED*dt share of the remaining distance, capped at all of it, so the motion
        // eases out and cannot overshoot on long frames.
        var toDelta = (m_desiredAnchorPos - currPos) * (multiplier < 1.0f ? multiplier : 1.0f);
        currPos += toDelta;

        m_scrollRect.verticalNormalizedPosition = currPos;
    }
} // class AutoScroll

} // namespace rpg.ui
