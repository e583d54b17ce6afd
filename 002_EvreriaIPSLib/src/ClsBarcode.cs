/*
 * Holds one barcode's description as plain get/set properties over private fields: type label,
 * text and raw byte values, start coordinates, X and Y size, orientation and a status code. No
 * property checks or converts what it stores, so keeping the fields consistent is up to whoever
 * fills the object.
 */
using System;

namespace Evreria.IPSLib
{
    public class ClsBarcode
    {
        private string mType;
        private int mStartY;
        private int mStartX;
        private double mOrientation;
        private int mSizeX;
        private int mSizeY;
        private int mRecoStatus;
        private string mValue;
        private Byte[] mBinaryValue;

        /// <summary>
        /// Leaves every field at its default: Type, Value and BinaryValue start as null, all
        /// numbers as zero.
        /// </summary>
        public ClsBarcode()
        {
        }

        /// <summary>
        /// Value and BinaryValue are stored separately; setting one never updates the other.
        /// </summary>
        public string Value
        {
            get
            {
                return mValue;
            }
            set
            {
                mValue = value;
            }
        }

        public string Type
        {
            get
            {
                return mType;
            }
            set
            {
                mType = value;
            }
        }

        /// <summary>
        /// Returns and stores the array reference itself, so changing its bytes afterwards changes
        /// what this object holds.
        /// </summary>
        public byte[] BinaryValue
        {
            get
            {
                return mBinaryValue;
            }
            set
            {
                mBinaryValue = value;
            }

        }

        public int StartX
        {
            get
            {
                return mStartX;
            }
            set
            {
                mStartX = value;
            }
        }


        public int StartY
        {
            get
            {
                return mStartY;
            }
            set
            {
                mStartY = value;
            }

        }

        public int SizeX
        {
            get
            {
                return mSizeX;
            }
            set
            {
                mSizeX = value;
            }
        }


        public int SizeY
        {
            get
            {
                return mSizeY;
            }
            set
            {
                mSizeY = value;
            }
        }


        public double Orientation
        {

            get
            {
                return mOrientation;
            }

            set
            {
                mOrientation = value;
            }
        }

        /// <summary>
        /// Accepts any int; this class gives no meaning to particular codes.
        /// </summary>
        public int RecoStatus
        {
            get
            {
                return mRecoStatus;
            }
            set
            {
                mRecoStatus = value;
            }
        }

    }
}
