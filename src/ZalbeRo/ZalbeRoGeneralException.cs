/*
 * Application exception that carries a message and a caption. Both are either passed in or read
 * from a ResourceManager in the current UI culture, and GeneralFunctions.ShowException uses them
 * as the message box text and title.
 */
using System;
using System.Resources;
using System.Globalization;

namespace Jalteren.ZalbeRo
{
    [Serializable]
    class ZalbeRoGeneralException : ApplicationException
    {
        string memberErrorMessage;
        string memberErrorCaption;

        public ZalbeRoGeneralException()
        {             
        }

        public ZalbeRoGeneralException (string errorString)
        {
            // This constructor sets only the message, so Caption stays null.
            memberErrorMessage = errorString;
        }
        
        public ZalbeRoGeneralException(string errorString, System.Exception errorException)
        {
        }
        
        protected ZalbeRoGeneralException(string serializationInfo, string streamingContext)
        {
        }

        public ZalbeRoGeneralException(ResourceManager resourceManager, string messageResourceName, string captionResourceName)
        {
            // ResourceManager.GetString returns null for a resource name it cannot find, which
            // leaves Message or Caption null.
            memberErrorMessage = resourceManager.GetString(messageResourceName, CultureInfo.CurrentUICulture);
            memberErrorCaption = resourceManager.GetString(captionResourceName, CultureInfo.CurrentUICulture);
        }

        public string Caption
        {
            get 
            {
                return memberErrorCaption;
            }
        }

        /// <summary>
        /// Returns the stored text rather than the base exception message, so Message is null
        /// whenever the constructor used did not set it.
        /// </summary>
        public override string Message
        {
            get
            {
                return memberErrorMessage;
            }
        }



    }
}
