/*
 * Extends the person model with a user's login name, an optional login payload, image fields, a
 * representative id and a local changed-record flag. All of them follow the skip-if-equal,
 * notify-otherwise setter pattern.
 */
using Valmelor_Authentication_Interfaces;
using TaldaNo.Enderecos;
using System;
using System.Text.Json.Serialization;

namespace TaldaNo.Pessoas
{
    public class UsuarioModel : PessoaModel
    {
        private string _login = "";
        public string Login
        {
            get => _login;
            set
            {
                if (string.Equals(_login, value, StringComparison.Ordinal)) return;
                _login = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Equality uses LoginApiModel's own Equals, or reference identity if it defines none.
        /// Assigning null over null raises nothing.
        /// </summary>
        private LoginApiModel? _loginModel;
        public LoginApiModel? LoginModel
        {
            get { return _loginModel; }
            set
            {
                if (Equals(_loginModel, value)) return;
                _loginModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept as a string, like ImagemPlanoFundo, with whatever content the caller sets.
        /// </summary>
        private string _fotoUsuario = "";
        public string FotoUsuario
        {
            get => _fotoUsuario;
            set
            {
                if (string.Equals(_fotoUsuario, value, StringComparison.Ordinal)) return;
                _fotoUsuario = value;
                OnPropertyChanged();
            }
        }

        private string _imagemPlanoFundo = "";
        public string ImagemPlanoFundo
        {
            get => _imagemPlanoFundo;
            set
            {
                if (string.Equals(_imagemPlanoFundo, value, StringComparison.Ordinal)) return;
                _imagemPlanoFundo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as a plain string; this class keeps no navigation object for the representative.
        /// </summary>
        private string _id_Representante = "";
        public string Id_Representante
        {
            get => _id_Representante;
            set
            {
                if (string.Equals(_id_Representante, value, StringComparison.Ordinal)) return;
                _id_Representante = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Left out of JSON and never set by this class, so it changes only when callers mark or
        /// clear it.
        /// </summary>
        private bool _registroAlterado;
        [JsonIgnore]
        public bool RegistroAlterado 
        { 
            get => _registroAlterado;
            set
            {
                if (_registroAlterado == value) return;
                _registroAlterado = value;
                OnPropertyChanged();
            }
        }

    }
}
