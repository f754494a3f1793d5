/*
 * Holds layout data: named items and templates, each with a position, a script string, named
 * sub-items, and a type name with string field values. The constructors fill every dictionary, so
 * loaded data can be added without null checks. Initialize copies each item's dictionary key into
 * its name, so the keys decide item names.
 */
using System;
using System.Collections.Generic;
using aldeTor.Mathematics;

namespace aldeTor.Assets {
    public class LayoutSubItem {
        public Vec3 trans;
        public String script;
    }

    public class LayoutItem {
        public String name;
        public Vec3 trans;
        public String script;
        public Dictionary<String, LayoutSubItem> subitems;

        public string ObjectType;
        public Dictionary<string, string> ObjectFields;

        public string template;

        public LayoutItem() {
            ObjectFields = new Dictionary<string, string>();
            subitems = new Dictionary<string, LayoutSubItem>();
            // Items take the type name "Layout" unless loaded data sets another.
            ObjectType = "Layout";
        }
    }

    public class LayoutAsset : Asset {
        public Dictionary<string, LayoutItem> templates;
        public Dictionary<string, LayoutItem> items;

        public LayoutAsset() {
            templates = new Dictionary<string, LayoutItem>();
            items = new Dictionary<string, LayoutItem>();
        }

        public override System.Boolean Initialize() {
            foreach (KeyValuePair<string, LayoutItem> item in items) {
                // Only items are renamed; entries in templates keep whatever name was loaded.
                item.Value.name = item.Key;
            }
            return true;
        }
    }
}
