/*
 * Wrapper contract over a TextMeshPro UI text, exposing its text, color, font size, margin,
 * enabled flag, GameObject and RectTransform; Alignment is write-only.
 */
using UnityEngine;

namespace Client.UI {
    public interface ITextMeshProUGUIAdapter {
        bool            Enabled         {get; set; }
        GameObject      GameObject      {get; }
        RectTransform   RectTransform   {get; }
        string          Text            {get;set; }
        TextAlignment   Alignment       {set;}
        Color           Color           {get;set;}
        Vector4         Margin          {get; set; }
        /// <summary>
        /// Font styles are passed as a plain int, so style flags travel as a raw bit mask.
        /// </summary>
        int           FontStyles        {get; set; }
        Vector2 GetSize();
        float           FontSize        {get; set; }
    }
}
