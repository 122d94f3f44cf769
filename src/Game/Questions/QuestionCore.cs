/*
 * Defines one question with four answer slots, a correctIndex and a value, plus a list wrapper;
 * Unity can serialize both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Questions
{
    [System.Serializable]
    public class Question
    {
        public string questionText;
        public string[] answers = new string[4];
        public int correctIndex;
        public int value;
    }

    [System.Serializable]
    public class QuestionList
    {
        public List<Question> questions;
    }
}
