/*
 * Holds the data for one side-menu entry: display text, icon, title, a parameter string, colours,
 * a page Type and a flag named FinalizarApp. Every setter compares the new value with the stored
 * one and calls OnPropertyChanged only when it differs. Bound views therefore refresh once per
 * real change, and assigning the same value again raises nothing.
 */
using JaldaTo.Reflection;
using System;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public class SideMenuItem : NotifyPropertyChanged<SideMenuItem>
    {
        #region Atributos

        /// <summary>
        /// The constructor sets these four strings to empty, so they read as "" rather than null
        /// until a caller assigns null.
        /// </summary>
        string _Text, _Icon, _Parameter, _Title;
        bool _finalizarApp;
        Type _page;
        Color _TextColor, _backgroundColor;

        #endregion

        #region Construtores

        /// <summary>
        /// TextColor is set through its setter, so a notification is raised here. BackgroundColor
        /// is left at default(Color).
        /// </summary>
        public SideMenuItem()
        {
            _Text = _Icon = _Parameter = _Title = "";
            this.TextColor = Color.Black;
        }

        #endregion

        #region Propriedades

        public string Text
        {
            get => _Text;
            set
            {
                // string.Equals is ordinal and case-sensitive, so changing "Menu" to "menu"
                // notifies, and so does changing null to "".
                if (!string.Equals(_Text, value))
                {
                    _Text = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Icon
        {
            get => _Icon;
            set
            {
                if (!string.Equals(_Icon, value))
                {
                    _Icon = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Parameter
        {
            get => _Parameter;
            set
            {
                if (!string.Equals(_Parameter, value))
                {
                    _Parameter = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Title
        {
            get => _Title;
            set
            {
                if (!string.Equals(_Title, value))
                {
                    _Title = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool FinalizarApp
        {
            get => _finalizarApp;
            set
            {
                if (_finalizarApp != value)
                {
                    _finalizarApp = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Stores a Type rather than a page instance, and the comparison is by Type identity.
        /// </summary>
        public Type Page
        {
            get => _page;
            set
            {
                if (_page != value)
                {
                    _page = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color TextColor
        {
            get => _TextColor;
            set
            {
                if (_TextColor != value)
                {
                    _TextColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (_backgroundColor != value)
                {
                    _backgroundColor = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

    }
}
