/*
 * Holds one data-file record, an integer id and a text location, and converts it to and from
 * binary form. Its setters raise PropertyChanged so that a bound grid picks up edits.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;

namespace ZenriNex.DynamicObjectsEditorPro
{
    public class DynamicObject : INotifyPropertyChanged
    {
        private int _id;
        private string _location;

        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        /// <summary>
        /// Reads one record as a 4-byte id, then a 4-byte byte count, then that many bytes decoded
        /// as GB2312. The fields are set directly, so no change events fire.
        /// </summary>
        public static DynamicObject Read(BinaryReader reader, int version)
        {
            DynamicObject dynamicObject = new DynamicObject();

            dynamicObject._id = reader.ReadInt32();
            dynamicObject._location = Encoding.GetEncoding("GB2312").GetString(reader.ReadBytes(reader.ReadInt32()));

            return dynamicObject;
        }

        public static void Write(BinaryWriter writer, DynamicObject dynamicObject, int version)
        {
            writer.Write(dynamicObject._id);
            // The length prefix counts encoded bytes, not characters, because GB2312 stores
            // Chinese characters in two bytes. Read depends on this count.
            writer.Write(Encoding.GetEncoding("GB2312").GetByteCount(dynamicObject._location));
            writer.Write(Encoding.GetEncoding("GB2312").GetBytes(dynamicObject._location));
        }

        public DynamicObject(int id, String location)
        {
            _id = id;
            _location = location;
        }

        /// <summary>
        /// Builds a default record with id 0 and an empty location, which Write stores as a zero
        /// length followed by no bytes.
        /// </summary>
        public DynamicObject()
            : this (0, "")
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
