/*
 * Save data that copies its scene key into saveInfo.title and its latest text into
 * saveInfo.caption; its Create factories return this type.
 */
using ADV.Data;
using System.Collections.Generic;

namespace MyGame
{
    public class MySaveData : ADV.Data.SaveData
    {
        protected MySaveData(SaveInfoScheme scheme, Mode mode) : base(scheme, mode)
        {
        }

        protected MySaveData(SaveInfo saveInfo, string sceneKey, string textKey, List<string> sceneKeyList, List<Choice> choiceList, Dictionary<string, string> variables, Mode mode) : base(saveInfo, sceneKey, textKey, sceneKeyList, choiceList, variables, mode)
        {
            // Copies the scene key into the title once the base constructor has run.
            this.saveInfo.title = this.sceneKey;
        }

        protected MySaveData(SaveData saveData) : base(saveData)
        {
        }

        protected override void SceneKeySetted()
        {
            this.saveInfo.title = this.sceneKey;
        }

        protected override bool IsTextSame(string textKey, string text)
        {
            // Text counts as unchanged only when the base agrees and the caption already equals
            // it, so a caption that differs makes the texts differ.
            return base.IsTextSame(textKey, text) && text == this.saveInfo.caption;
        }

        protected override void DoSetText(string textKey, string text)
        {
            base.DoSetText(textKey, text);
            // Runs after the base update, so the caption holds the text just set.
            this.saveInfo.caption = text;
        }

        /// <summary>
        /// These hide the base Create methods rather than override them, so only calls made through
        /// MySaveData reach them.
        /// </summary>
        public new static SaveData Create(SaveInfoScheme scheme, Mode mode)
        {
            return new MySaveData(scheme, mode);
        }

        public new static SaveData Create(SaveInfo saveInfo, string sceneKey, string textKey, List<string> sceneKeyList, List<Choice> choiceList, Dictionary<string, string> variables, Mode mode)
        {
            return new MySaveData(saveInfo, sceneKey, textKey, sceneKeyList, choiceList, variables, mode);
        }

        public new static SaveData Create(SaveData saveData)
        {
            return new MySaveData(saveData);
        }
    }
}
