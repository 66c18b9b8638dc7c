/*
 * Holds a nested tree of string data. An sro root carries header text values and a list of Objeto
 * items. Each Objeto carries a number and a list of Evento entries, and each Evento carries its
 * own place fields plus a separate Localizacao in destino. No member parses, validates or converts
 * anything, so counts, dates and times are all kept exactly as the strings given. Every backing
 * field starts as an empty string, an empty list or a new Localizacao, so a freshly built tree can
 * be walked without null checks until a caller assigns null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RennoTo
{
    /// <summary>
    /// Only groups the nested model classes; it holds no state, and the nested types can be created
    /// without an instance of it.
    /// </summary>
    public class CorreiosXml
    {
        
        public CorreiosXml()
        {
        }
        
        /// <summary>
        /// Root of the tree. Public read/write properties and an implicit parameterless constructor
        /// let XmlSerializer create and fill it. With no attributes present, such a serializer
        /// matches elements by these exact, case-sensitive property names.
        /// </summary>
        public class sro
        {
            public string versao
            {
                get
                {
                    return m_versao;
                }
                set
                {
                    m_versao = value;
                }
            }
            
            /// <summary>
            /// The count is kept as text, so a caller that needs a number must parse it and handle
            /// a non-numeric value itself. Nothing here keeps it in step with objetos.Count.
            /// </summary>
            public string qtd
            {
                get
                {
                    return m_qtd;
                }
                set
                {
                    m_qtd = value;
                }
            }
            
            public string TipoPesquisa
            {
                get
                {
                    return m_TipoPesquisa;
                }
                set
                {
                    m_TipoPesquisa = value;
                }
            }
            
            public string TipoResultado
            {
                get
                {
                    return m_TipoResultado;
                }
                set
                {
                    m_TipoResultado = value;
                }
            }
            
            /// <summary>
            /// The setter stores whatever list it gets, including null. After null is assigned, the
            /// getter returns null rather than the empty list made by the field initialiser.
            /// </summary>
            public System.Collections.Generic.List<RennoTo.CorreiosXml.Objeto> objetos
            {
                get
                {
                    return m_objetos;
                }
                set
                {
                    m_objetos = value;
                }
            }
            
            /// <summary>
            /// With empty-string defaults, a property that is never assigned reads as "" rather
            /// than null, so string methods can be called on it directly.
            /// </summary>
            private string m_versao = "";
            
            private string m_qtd = "";
            
            private string m_TipoPesquisa = "";
            
            private string m_TipoResultado = "";
            
            /// <summary>
            /// Starts as an empty list so callers can Add items without creating it first.
            /// </summary>
            private System.Collections.Generic.List<RennoTo.CorreiosXml.Objeto> m_objetos = new System.Collections.Generic.List<RennoTo.CorreiosXml.Objeto>();
        }
        
        /// <summary>
        /// One item: its number plus its own event list, which also starts empty.
        /// </summary>
        public class Objeto
        {
            public string numero
            {
                get
                {
                    return m_numero;
                }
                set
                {
                    m_numero = value;
                }
            }
            
            /// <summary>
            /// Events stay in whatever order the list was filled; nothing here sorts or removes
            /// duplicates.
            /// </summary>
            public System.Collections.Generic.List<RennoTo.CorreiosXml.Evento> evento
            {
                get
                {
                    return m_evento;
                }
                set
                {
                    m_evento = value;
                }
            }
            
            private string m_numero = "";
            
            private System.Collections.Generic.List<RennoTo.CorreiosXml.Evento> m_evento = new System.Collections.Generic.List<RennoTo.CorreiosXml.Evento>();
        }
        
        /// <summary>
        /// Date and time are separate strings that are never combined or parsed here, so any format
        /// checking belongs to the code that reads them.
        /// </summary>
        public class Evento
        {
            public string tipo
            {
                get
                {
                    return m_tipo;
                }
                set
                {
                    m_tipo = value;
                }
            }
            
            public string status
            {
                get
                {
                    return m_status;
                }
                set
                {
                    m_status = value;
                }
            }
            
            public string data
            {
                get
                {
                    return m_data;
                }
                set
                {
                    m_data = value;
                }
            }
            
            public string hora
            {
                get
                {
                    return m_hora;
                }
                set
                {
                    m_hora = value;
                }
            }
            
            public string descricao
            {
                get
                {
                    return m_descricao;
                }
                set
                {
                    m_descricao = value;
                }
            }
            
            public string recebedor
            {
                get
                {
                    return m_recebedor;
                }
                set
                {
                    m_recebedor = value;
                }
            }
            
            public string documento
            {
                get
                {
                    return m_documento;
                }
                set
                {
                    m_documento = value;
                }
            }
            
            public string comentario
            {
                get
                {
                    return m_comentario;
                }
                set
                {
                    m_comentario = value;
                }
            }
            
            /// <summary>
            /// local, codigo, cidade and uf repeat names found on Localizacao. These describe the
            /// event's own place, while destino holds a second, independent set.
            /// </summary>
            public string local
            {
                get
                {
                    return m_local;
                }
                set
                {
                    m_local = value;
                }
            }
            
            public string codigo
            {
                get
                {
                    return m_codigo;
                }
                set
                {
                    m_codigo = value;
                }
            }
            
            public string cidade
            {
                get
                {
                    return m_cidade;
                }
                set
                {
                    m_cidade = value;
                }
            }
            
            public string uf
            {
                get
                {
                    return m_uf;
                }
                set
                {
                    m_uf = value;
                }
            }
            
            public string sto
            {
                get
                {
                    return m_sto;
                }
                set
                {
                    m_sto = value;
                }
            }
            
            /// <summary>
            /// Assigning null replaces the pre-built instance, after which reads such as
            /// destino.cidade throw NullReferenceException.
            /// </summary>
            public RennoTo.CorreiosXml.Localizacao destino
            {
                get
                {
                    return m_destino;
                }
                set
                {
                    m_destino = value;
                }
            }
            
            private string m_tipo = "";
            
            private string m_status = "";
            
            private string m_data = "";
            
            private string m_hora = "";
            
            private string m_descricao = "";
            
            private string m_recebedor = "";
            
            private string m_documento = "";
            
            private string m_comentario = "";
            
            private string m_local = "";
            
            private string m_codigo = "";
            
            private string m_cidade = "";
            
            private string m_uf = "";
            
            private string m_sto = "";
            
            private RennoTo.CorreiosXml.Localizacao m_destino = new RennoTo.CorreiosXml.Localizacao();
        }
        
        /// <summary>
        /// Place record used for Evento.destino. It adds bairro to the fields Evento already has
        /// and, like the other classes, only stores strings.
        /// </summary>
        public class Localizacao
        {
            public string local
            {
                get
                {
                    return m_local;
                }
                set
                {
                    m_local = value;
                }
            }
            
            public string codigo
            {
                get
                {
                    return m_codigo;
                }
                set
                {
                    m_codigo = value;
                }
            }
            
            public string cidade
            {
                get
                {
                    return m_cidade;
                }
                set
                {
                    m_cidade = value;
                }
            }
            
            public string bairro
            {
                get
                {
                    return m_bairro;
                }
                set
                {
                    m_bairro = value;
                }
            }
            
            public string uf
            {
                get
                {
                    return m_uf;
                }
                set
                {
                    m_uf = value;
                }
            }
            
            private string m_local = "";
            
            private string m_codigo = "";
            
            private string m_cidade = "";
            
            private string m_bairro = "";
            
            private string m_uf = "";
        }
    }
}
