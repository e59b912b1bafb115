/*
 * Lets the ObjectTreeAccessor work on JSON: a string root is parsed with MiniJSON into an object
 * tree before the base Init receives it, and the accessor reports its style as JSON.
 */
using VELVEREN.Data;
using UnityEngine;
using MiniJSON;

namespace VELVEREN.Data {
    public sealed class JSONAccessor : ObjectTreeAccessor {
        public JSONAccessor() {

        }

        //---------------------------------------------------------------------
        // ObjectTreeAccessor
        //---------------------------------------------------------------------
        public override bool Init(object root) {
            // Non-string roots go to the base unchanged, so an already parsed tree is accepted as
            // well; when Deserialize returns null an error is logged and Init fails.
            if (root is string) {
                root = Json.Deserialize((string)root);
                if (root == null) {
                    Debug.LogError("rootがJSON以外のテキスト");
                    return false;
                }
            }

            return base.Init(root);
        }

        //---------------------------------------------------------------------
        // ObjectTreeAccessor
        //---------------------------------------------------------------------
        public override Style style {
            get {
                return Style.JSON;
            }
        }
    }
}
