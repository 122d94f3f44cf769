/*
 * Pairs one answer's text with whether it is correct.
 */
namespace Game.Questions
{
    internal class ShuffledAnswer
    {
        public string text;
        public bool isCorrect;
    }
}
