using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MobileEconomist
{
    /// <summary>
    /// Запись таблицы статей
    /// </summary>
    internal class ArticlesTableRecord
    {
        /// <summary>
        /// Имя статьи
        /// </summary>
        internal string ArticleName;
        /// <summary>
        /// Идентификатор статьи
        /// </summary>
        internal string ArticleID;

        /// <summary>
        /// An empty constructor; both fields stay null until assigned.
        /// </summary>
        public ArticlesTableRecord()
        {
        }
    }


    /// <summary>
    /// Многие объекты программы хранятся в списках. 
    /// </summary>
    /// <remarks>
    /// Класс служит для хранения каждого очередного объекта.
    /// </remarks>
    public class Item
    {
        /// <summary>
        /// Внутреннай идентификатор объекта.
        /// </summary>
        /// <remarks>
        /// В нем закодированы следующие данные (считая справа):
        /// Самая правая цифра - не обрабатывается. Фиктивная.
        /// Следующие две цифры - отвечают за идентификатор или условный конкретный номер объекта.
        /// Следующие две цифры - отвечают за идентификатор или иерархическое положение объекта.
        /// </remarks>
        private int _ID =0;

        /// <summary>
        /// Произвольный текст, отображаемый в балнке объекта.
        /// </summary>
        private string _Text;
        /// <summary>
        /// Путь к картинке в формате png, которая будет содержаться в иконке.
        /// </summary>
        private string _Image;
        /// <summary>
        /// Произвольный текст, не отображаемый в балнке объекта. Для программы служит накопителем информации.
        /// </summary>
        private string _Tag;
        
        /// <summary>
        /// Характеризует наличие включенности объекта.
        /// </summary>
        private bool _Deleted =false;

        /// <summary>
        /// Список объектов, входящих в данный элемент.
        /// </summary>
        private List<Item> _Items;

        /// <summary>
        /// В объекте всегда присутствует свойство MaxID. Это емкость массива объектов, входящих в данный элемент.
        /// </summary>
        /// <remarks>
        /// Емкость включает в себя как включенные, так и выключенные объекты.
        /// </remarks>
        private int _MaxID = 0;
                

        /// <summary>
        /// Класс служит для хранения каждого очередного объекта.
        /// </summary>
        /// <remarks>
        /// Конструктор создает  список объектов, входящих в данный элемент.
        /// </remarks>
        public Item()
        {
            // The child list is created here so Items is never null on a new object; the setter
            // can still replace it, including with null.
            _Items = new List<Item>();
        }

        /// <summary>
        /// Получение количества включенных объектов в данный объект.
        /// </summary>
        /// <returns>Количество включенных объектов</returns>
        public int GetActiveCount()
        {
            // Counts only direct children whose Deleted flag is false; grandchildren are not
            // visited. This throws if Items has been set to null.
            int activeCount = 0; int i = 0; for (; i < Items.Count; i++) if (Items[i]._Deleted == false) activeCount ++; return activeCount;
        }

        /// <summary>
        /// Характеризует наличие включенности объекта.
        /// </summary>
        [XmlAttribute]
        public bool Deleted { get { return _Deleted; } set { _Deleted = value; } }

        /// <summary>
        /// Внутреннай идентификатор объекта.
        /// </summary>
        /// <remarks>
        /// Значение прописывается в XML-формат как аттрибут.
        /// В нем закодированы следующие данные (считая справа):
        /// Самая правая цифра - не обрабатывается. Фиктивная.
        /// Следующие две цифры - отвечают за идентификатор или условный конкретный номер объекта.
        /// Следующие две цифры - отвечают за идентификатор или иерархическое положение объекта.
        /// </remarks>
        [XmlAttribute]
        public int ID { get { return _ID; } set { _ID = value; } }
        
        /// <summary>
        /// Произвольный текст, отображаемый в балнке объекта.
        /// </summary>
        /// <remarks>
        /// Значение прописывается в XML-формат как аттрибут.
        /// </remarks>
        [XmlAttribute]
        public string Text { get { return _Text; } set { _Text = value; } }
        
        /// <summary>
        /// Путь к картинке в формате png, которая будет содержаться в иконке.
        /// </summary>
        /// <remarks>
        /// Значение прописывается в XML-формат как аттрибут.
        /// </remarks>
        [XmlAttribute]
        public string Image { get { return _Image; } set { _Image = value; } }
        
        /// <summary>
        /// Произвольный текст, не отображаемый в балнке объекта. Для программы служит накопителем информации.
        /// </summary>
        /// <remarks>
        /// Значение прописывается в XML-формат как аттрибут.
        /// </remarks>
        [XmlAttribute]
        public string Tag { get { return _Tag; } set { _Tag = value; } }
        
        /// <summary>
        /// В объекте всегда присутствует свойство MaxID. Это емкость массива объектов, входящих в данный элемент.
        /// </summary>
        /// <remarks>
        /// Значение прописывается в XML-формат как аттрибут.
        /// Емкость включает в себя как включенные, так и выключенные объекты.
        /// </remarks>
        [XmlAttribute]
        public int MaxID { get { return _MaxID; } set { _MaxID = value; } }

        /// <summary>
        /// Список объектов, входящих в данный элемент.
        /// </summary>
        public List<Item> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }
    }

}
