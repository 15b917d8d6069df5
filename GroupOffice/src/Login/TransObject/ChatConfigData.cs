/*
 * Data contract that carries one chat setting string, excludeExtension, for serialization.
 */
namespace GroupOffice.Login.TransObject
{
    using System;
    using System.Runtime.Serialization;

    [Serializable, DataContract]
    internal class ChatConfigData
    {
        [DataMember]
        public string excludeExtension { get; set; }
    }
}
