/*
 * Holds one preset value for each option; serialized with XmlSerializer, each element's text is
 * the exact spelling of that value, such as StackSide_Bottom containing Bot, or Boolean_true
 * containing true.
 */
using System;
using System.Xml.Serialization;

namespace COM3D2.PresetLabeler.Managed
{
    public class ExplanatolyNote
    {
        /// <summary>
        /// Values come from field initializers, so a new instance always serializes the same way.
        /// </summary>
        [XmlElement("Boolean_true")]
        public Boolean flgEnable = true;

        [XmlElement("Boolean_false")]
        public Boolean flgDisable = false;

        [XmlElement("StackSide_Top")]
        public EDrawElementPosition flgStackSide_Top = EDrawElementPosition.Top;

        [XmlElement("StackSide_Bottom")]
        public EDrawElementPosition flgStackSide_Bot = EDrawElementPosition.Bot;

        [XmlElement("TextAlignment_Left")]
        public TextPosition.ECustomTextAlignment flgLeftAlignment = TextPosition.ECustomTextAlignment.Left;

        [XmlElement("TextAlignment_Center")]
        public TextPosition.ECustomTextAlignment flgCenterAlignment = TextPosition.ECustomTextAlignment.Center;

        [XmlElement("TextAlignment_Right")]
        public TextPosition.ECustomTextAlignment flgRightAlignment = TextPosition.ECustomTextAlignment.Right;
    }

    /// <summary>
    /// XmlSerializer writes enums by member name, so XML holds Top or Bot rather than numbers.
    /// </summary>
    public enum EDrawElementPosition
    {
        Top,
        Bot
    }

    public enum ETextureLayerLevel
    {
        Front,
        Back
    }
}
