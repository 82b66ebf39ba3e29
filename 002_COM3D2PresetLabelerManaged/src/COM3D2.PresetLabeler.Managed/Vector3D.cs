/*
 * Stores an XML-serializable three-float vector and converts it to a Unity Vector3.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace COM3D2.PresetLabeler.Managed
{
    public class Vector3D
    {
        [XmlElement("X")]
        public float X;

        [XmlElement("Y")]
        public float Y;

        [XmlElement("Z")]
        public float Z;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; it starts all components at
        /// zero.
        /// </summary>
        public Vector3D()
        {
            Init();
        }

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public void Init()
        {
            X = 0f;
            Y = 0f;
            Z = 0f;
        }

        /// <summary>
        /// Vector3 is a struct, so editing the returned value leaves this object unchanged.
        /// </summary>
        public Vector3 GetVector3()
        {
            Vector3 result = new Vector3(X, Y, Z);
            return result;
        }
    }
}
