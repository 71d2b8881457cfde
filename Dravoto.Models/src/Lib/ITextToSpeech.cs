/*
 * Single-method contract that passes a string of text to be spoken.
 */
namespace Dravoto.Models.Lib
{
    public interface ITextToSpeech
    {
        void Speak(string text);
    }
}
