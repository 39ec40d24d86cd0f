// Stand-in for the speech recogniser (Java class com.standin.speech.Recognizer, used by ASRController).
//   void StartListening(string objectName, string callbackName)   sends DeviceStandIns.NextSentence (taken; "" when none)
//     to callbackName on objectName.
namespace Plugins.Devices
{
    public class SpeechDevice
    {
        public void StartListening(string objectName, string callbackName)
        {
            string sentence = DeviceStandIns.NextSentence ?? "";
            DeviceStandIns.NextSentence = null;
            DeviceStandIns.Send(objectName, callbackName, sentence);
        }
    }
}
