// Stand-in for TextMeshPro: text components, input field, dropdown, font assets, link info and
// TMP_TextUtilities.FindIntersectingLink. Layout is plain: rich-text tags (<...>) are not shown,
// the visible characters sit on one line, and each is fontSize * 0.5 wide for preferredWidth.
// Link lookup spreads the visible characters evenly over the text's world rect.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; } = new TMP_FontAsset { name = "LiberationSans SDF" };
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string id, linkText;
        public string GetLinkID() => id;
        public string GetLinkText() => linkText;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
        public int linkCount;
    }

    public class TMP_Text : MaskableGraphic
    {
        static readonly Regex tag = new Regex("<[^<>]+>");
        static readonly Regex linkTag = new Regex("^<link=(\"?)(.*)\\1>$");

        [SerializeField] string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get; set; } = 36;
        public float preferredWidth => Parse(out _).Length * fontSize * 0.5f;

        public TMP_TextInfo textInfo
        {
            get
            {
                // Each read parses the text again and returns a new object, so edits to the result
                // are not kept, whereas TextMeshPro keeps one textInfo instance and refills it
                // when the mesh updates.
                Parse(out var links);
                return new TMP_TextInfo { linkInfo = links.ToArray(), linkCount = links.Count };
            }
        }

        // The visible characters of the text (tags removed) and its <link=ID>...</link> spans.
        internal string Parse(out List<TMP_LinkInfo> links)
        {
            links = new List<TMP_LinkInfo>();
            var visible = new StringBuilder();
            string openId = null;
            int openStart = 0, last = 0;
            foreach (Match m in tag.Matches(m_text))
            {
                visible.Append(m_text, last, m.Index - last);
                last = m.Index + m.Length;
                var link = linkTag.Match(m.Value);
                if (link.Success) { openId = link.Groups[2].Value; openStart = visible.Length; }
                else if (m.Value == "</link>" && openId != null)
                {
                    links.Add(new TMP_LinkInfo
                    {
                        textComponent = this, id = openId, linkTextfirstCharacterIndex = openStart,
                        linkTextLength = visible.Length - openStart, linkText = visible.ToString(openStart, visible.Length - openStart)
                    });
                    openId = null;
                }
            }
            visible.Append(m_text, last, m_text.Length - last);
            return visible.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        // Index in textInfo.linkInfo of the link under the position, -1 if none.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            // The camera argument is ignored: the position is compared with the world corners
            // directly, as for an overlay canvas, while TextMeshPro projects through the camera
            // when one is given.
            var corners = new Vector3[4];
            text.rectTransform.GetWorldCorners(corners);
            var visible = text.Parse(out var links);
            float left = corners[0].x, width = corners[2].x - left;
            if (visible.Length == 0 || width <= 0 || position.x < left || position.x >= left + width || position.y < corners[0].y || position.y >= corners[1].y)
                return -1;
            int index = (int)((position.x - left) / width * visible.Length);
            return links.FindIndex(l => index >= l.linkTextfirstCharacterIndex && index < l.linkTextfirstCharacterIndex + l.linkTextLength);
        }
    }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public TMP_Text textComponent;
        public TMP_FontAsset fontAsset;
        [SerializeField] string m_Text = "";
        [SerializeField] ContentType m_ContentType;

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; ForceLabelUpdate(); } }

        // Selecting the field raises onSelect with its text.
        public override void Select() => onSelect.Invoke(m_Text);

        // There is no caret to move.
        public void MoveTextEnd(bool shift) { }

        void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (m_Text == value) return;
            m_Text = value;
            ForceLabelUpdate();
            if (notify) onValueChanged.Invoke(value);
        }

        // The text component shows the text, masked for passwords.
        public void ForceLabelUpdate()
        {
            if (textComponent) textComponent.text = m_ContentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        [SerializeField] int m_Value;
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool notify)
        {
            // There are no options, so any int is kept as given; TMP_Dropdown clamps the value to
            // the range of its options.
            if (m_Value == input) return;
            m_Value = input;
            if (notify) onValueChanged.Invoke(input);
        }
    }
}
