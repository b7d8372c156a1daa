/*
 * Editable list of e-mail addresses bound to an ObservableCollection of EmailModel. Each existing
 * address gets a row with an entry and an icon button that sends mail through ClienteService. A
 * trailing blank entry, bound to EmailEmBranco, handles new addresses. On losing focus, a filled
 * blank entry appends a model and clears itself. An existing row cleared to empty removes its own
 * model.
 */
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using TaldaNo.Enderecos;
using CyleRa.Components;
using CyleRa.Entidades;
using CyleRa.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObsaRio.Views.Cliente.Component
{
    public class EmailListComponent : ContentView
    {
        private readonly IServiceProvider ServiceProvider;
        private readonly ClienteService ClienteService;
        /// <summary>
        /// Backing field for Emails; the caller's collection is kept by reference, so adds and
        /// removes here change the caller's list too.
        /// </summary>
        private ObservableCollection<EmailModel> _emails;
        /// <summary>
        /// Holds the trailing blank entry, captured through the This callback when the layout is
        /// built.
        /// </summary>
        private Entry EntryEmail;

        public ObservableCollection<EmailModel> Emails
        {
            get
            {
                return _emails;
            }

            set
            {
                // ObservableCollection uses reference equality, so only assigning a different
                // collection instance raises PropertyChanged.
                if (Object.Equals(_emails, value))
                {
                    return;
                }

                _emails = value;
                OnPropertyChanged("Emails");
            }
        }

        public String EmailEmBranco
        {
            get
            {
                return _emailEmBranco;
            }

            set
            {
                // Ordinal comparison; setting the same text again raises no notification.
                if (String.Equals(_emailEmBranco, value, StringComparison.Ordinal))
                {
                    return;
                }

                _emailEmBranco = value;
                OnPropertyChanged("EmailEmBranco");
            }
        }

        /// <summary>
        /// Starts empty so the blank entry shows only its placeholder.
        /// </summary>
        private string _emailEmBranco = "";

        /// <summary>
        /// GetRequiredService throws if ClienteService is not registered. Emails is set before
        /// InitilizeComponents so the bindings see the collection when built.
        /// </summary>
        public EmailListComponent(IBasePage pPage, ObservableCollection<EmailModel> pEmails)
        {
            ServiceProvider = pPage.ServiceProvider;
            ClienteService = pPage.ServiceProvider.GetRequiredService<ClienteService>();
            Emails = pEmails;
            InitilizeComponents();

        }

        /// <summary>
        /// Builds the view tree: a stack of one row per existing address, followed by the blank
        /// entry for new ones.
        /// </summary>
        public void InitilizeComponents()
        {
            Content = new StackLayout
            {
                Children = {
                    new StackLayout
                    {
                        Children =
                        {
                            new StackLayout
                            {

                            }.BindChildren(this, c => c.Emails, email =>  new InputGroup(() => new Entry
                            {
                                Placeholder = "E-mail",
                                Keyboard = Keyboard.Email,
                            }.SetFontSize(17)
                            .Bind(email,t=>t.Email)
                            .LostFocus(async pValor =>
                            {
                                if (pValor.IsEmpty())
                                {
                                    Emails.Remove(email);
                                }
                            }), 
                            () => new IconButton(MaterialIconsEnum.email).SetTapCommand(() => ClienteService.EnviarEmail(email.Email)), null, null))
                            ,
                            new Entry
                            {
                                Placeholder = "E-mail",
                                Keyboard = Keyboard.Email,
                            }.SetFontSize(17)
                            .Bind(this, c => c.EmailEmBranco)
                            .LostFocus(async pValor =>
                            {
                                if (!pValor.IsEmpty())
                                {
                                    Emails.Add(new EmailModel() { Email = pValor });
                                    EmailEmBranco = "";
                                }
                            }).This(async entry =>
                            {
                                EntryEmail = entry;
                            })

                        }
                    },


                }
            };
        }

        /// <summary>
        /// Builds the same row as the BindChildren template in InitilizeComponents, so the two must
        /// be kept in step.
        /// </summary>
        private View CriarEmailView(EmailModel email)
        {
            return new InputGroup(
                                 () => new Entry
                                 {
                                     Placeholder = "E-mail",
                                     Keyboard = Keyboard.Email,
                                 }.SetFontSize(17)
                                 .Bind(email, t => t.Email)
                                 .LostFocus(async pValor =>
                                {
                                    if (pValor.IsEmpty())
                                    {
                                        Emails.Remove(email);
                                    }
                                }),
                                () => new IconButton(MaterialIconsEnum.email).SetTapCommand(()=> ClienteService.EnviarEmail(email.Email))

                                , null, null);
        }

        /// <summary>
        /// Same append-and-clear logic as the blank entry's LostFocus handler; empty input adds
        /// nothing.
        /// </summary>
        private async Task AdicionarEmail(string pValor)
        {
            if (!pValor.IsEmpty())
            {
                Emails.Add(new EmailModel() { Email = pValor });
                EmailEmBranco = "";
            }
        }

        /// <summary>
        /// Same assignment as the This callback on the blank entry.
        /// </summary>
        private async Task ArmazenarEntryEmail(Entry entry)
        {
            EntryEmail = entry;
        }
    }
}
