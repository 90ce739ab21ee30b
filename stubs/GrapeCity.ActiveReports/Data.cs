// 帳票ライブラリの代替（スタンドイン）：帳票のデータフィールド。
// 実物はどのレジストリからも入手できないため、呼ばれるメンバーだけを自前で書いている。
using System.Collections.Generic;

namespace GrapeCity.ActiveReports.Data
{
    /// <summary>
    /// データソースの1列を表すフィールド。Run中は現在の行の値を持つ。
    /// </summary>
    public class Field
    {
        /// <summary>現在の行の値</summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// フィールドの集まり。名前で引き、無い名前はnullを返す。
    /// </summary>
    public class FieldCollection
    {
        private readonly Dictionary<string, Field> _fields = new Dictionary<string, Field>();

        /// <summary>名前でフィールドを取得する。無ければnull</summary>
        public Field this[string name]
        {
            get
            {
                Field f;
                return (null != name && _fields.TryGetValue(name, out f)) ? f : null;
            }
        }

        /// <summary>フィールドを追加する（既にあればそれを返す）</summary>
        public Field Add(string name)
        {
            Field f = this[name];
            if (null == f)
            {
                f = new Field();
                _fields.Add(name, f);
            }
            return f;
        }

        /// <summary>すべて削除する</summary>
        public void Clear()
        {
            _fields.Clear();
        }
    }
}
