/*
 * Drives the report and ticket chat views through one pair of bound lists, Messages and
 * ActiveReports, which hold whichever view TicketView selects. The view not shown is parked in the
 * Ticket* or Report* lists. The static INSTANCE points to the newest instance, and each later
 * instance takes over the first one's collections. Static entry points run on the WPF dispatcher
 * and route each incoming message to the bound lists when its kind matches the shown view, or to
 * the parked lists otherwise. OnPropertyChanged marks a newly selected contact read, and applies
 * Filter by moving contacts between ActiveReports and HiddenReports. The static members other than
 * SetTicketView need an instance and a current server.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CallAdmin.Core;
using CallAdmin.MVVM.View.Report;
using CallAdmin.MVVM.Model.Report;
using CallAdmin.Core.Current;
using CallAdmin.Core.Color;
using CallAdmin.Core.Socket;

namespace CallAdmin.MVVM.ViewModel.Report
{
    class ReportViewModel : ObservableObject
    {
        /// <summary>
        /// Reassigned by every constructor, so static methods work on the newest instance, which
        /// shares the first one's lists.
        /// </summary>
        private static ReportViewModel INSTANCE;

        public static bool Notify { get; internal set; } = true;
        public static bool DisableNotify { get; internal set; } = false;


        /// <summary>
        /// Ticket contacts and their messages are parked here while the report view is shown;
        /// RestartView empties it while the ticket view is shown.
        /// </summary>
        private ObservableCollection<MessageModel> TicketMessages { get; set; }

        private ObservableCollection<ContactModel> TicketContacts { get; set; }



        /// <summary>
        /// Report contacts and their messages are parked here while the ticket view is shown;
        /// RestartView empties it while the report view is shown.
        /// </summary>
        private ObservableCollection<MessageModel> ReportMessages { get; set; }

        private ObservableCollection<ContactModel> ReportContacts { get; set; }



        /// <summary>
        /// Both pseudo-contacts seeded by the first instance are given this list as their chat, and
        /// RestartView refills it with the shown view's welcome lines.
        /// </summary>
        public ObservableCollection<MessageModel> Messages { get; set; }

        /// <summary>
        /// Contacts shown for the current view; the filter moves non-matching ones into
        /// HiddenReports.
        /// </summary>
        public ObservableCollection<ContactModel> ActiveReports { get; set; }

        /// <summary>
        /// The same contact can be added here more than once by an "@" filter.
        /// </summary>
        private ObservableCollection<ContactModel> HiddenReports { get; set; }


        public RelayCommand SendCommand { get; set; }


        private ContactModel _selectedContact;
        /// <summary>
        /// Setting this raises OnPropertyChanged, which marks the contact read unless Ignore is
        /// set.
        /// </summary>
        public ContactModel SelectedContact { 
            get => _selectedContact; 
            set { _selectedContact = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Static, so it suppresses the next selection or filter reaction on whichever instance
        /// raises it; OnPropertyChanged clears it after every change.
        /// </summary>
        private static bool Ignore = false;

        private string _message;
        public string Message { 
            get => _message; 
            set { _message = value; OnPropertyChanged(); } 
        }


        private string _filter;
        public string Filter
        {
            get => _filter;
            set { _filter = value; OnPropertyChanged(); }
        }


        public ReportViewModel()
        {
            bool first = INSTANCE == null;
            if(INSTANCE == null)
            {
                TicketContacts = new ObservableCollection<ContactModel>();
                TicketMessages = new ObservableCollection<MessageModel>();

                ReportContacts = new ObservableCollection<ContactModel>();
                ReportMessages = new ObservableCollection<MessageModel>();

                Messages = new ObservableCollection<MessageModel>();
                ActiveReports = new ObservableCollection<ContactModel>();

                HiddenReports = new ObservableCollection<ContactModel>();
            }
            else
            {
                TicketContacts = INSTANCE.TicketContacts;
                TicketMessages = INSTANCE.TicketMessages;

                ReportContacts = INSTANCE.ReportContacts;
                ReportMessages = INSTANCE.ReportMessages;

                Messages = INSTANCE.Messages;
                ActiveReports = INSTANCE.ActiveReports;

                // The field is set first, and the property assignment then raises a change on this
                // instance, so a contact still selected is marked read again.
                _selectedContact = INSTANCE._selectedContact;
                SelectedContact = INSTANCE.SelectedContact;
                HiddenReports = INSTANCE.HiddenReports;
            }
                
            INSTANCE = this;

            // Only the first instance seeds the pseudo-contacts; a later one keeps the lists it
            // took over as they are.
            if (first)
            {
                // The pseudo-contact for the report view starts with the new-message status;
                // SendCommand never sends to the CALLADMIN id.
                ContactModel callAdmin = new ContactModel
                {
                    UniqueId = "CALLADMIN",
                    UserName = "CallAdmin",
                    MessageStatus = ChatColours.NEW_MESSAGE,
                    Messages = Messages
                };
                ReportContacts.Add(callAdmin);
                ReportMessages.Add(new MessageModel
                {
                    UserName = "CallAdmin",
                    UserColor = "#9d8ccd",
                    IsNative = true,
                    IsFirst = true,
                    Message = "Welcome to the reports view!\n\nLet me explain you what does the color next to the contact name means.\nRED: A new unread message is received\nBLUE: You've read the message, but didn't answer\nGREEN: You've read the message, and answered it\n\n",
                    Time = DateTime.Now
                });
                ReportMessages.Add(new MessageModel
                {
                    UserName = "CallAdmin",
                    UserColor = "#9d8ccd",
                    IsNative = true,
                    IsFirst = true,
                    Message = "Please note that, if an user disconnects the server, his report will also end and removed from your view.\nYou will be also able to see and speak on other peoples chat",
                    Time = DateTime.Now
                });
            }

            if (first)
            {
                // The pseudo-contact for the ticket view starts as read.
                ContactModel callAdmin = new ContactModel
                {
                    UniqueId = "CALLADMIN",
                    UserName = "CallAdmin",
                    MessageStatus = ChatColours.READED,
                    Messages = Messages
                };
                TicketContacts.Add(callAdmin);
                TicketMessages.Add(new MessageModel
                {
                    UserName = "CallAdmin",
                    UserColor = "#9d8ccd",
                    IsNative = true,
                    IsFirst = true,
                    Message = "Welcome to the tickets view!\n\nIn the ticket view, you can see every ticket opened by an\nuser, and send messages on that ticket even though if the\nclient is not online! He will be also be able to send\nmessages even if he's not during a report.",
                    Time = DateTime.Now
                });
                TicketMessages.Add(new MessageModel
                {
                    UserName = "CallAdmin",
                    UserColor = "#9d8ccd",
                    IsNative = true,
                    IsFirst = true,
                    Message = "Unlike reports, the ticket will remain here until you or the user closes it",
                    Time = DateTime.Now
                });
            }

            // Sends only to a real contact, and empties the input afterwards even when nothing was
            // sent.
            SendCommand = new RelayCommand(o =>
            {
                if(SelectedContact != null && !SelectedContact.UniqueId.Equals("CALLADMIN"))
                {
                    StringBuilder sb = new StringBuilder(Message);
                    string separator = "\n";

                    // Only the locally shown copy is wrapped, every 96 characters on the same
                    // scheme as the console: 200 characters get breaks at 96 and 193. The socket
                    // receives the unwrapped Message.
                    for (int i = 96; i < sb.Length; i += (96 + separator.Length))
                    {
                        sb.Insert(i, separator);
                    }

                    // The id goes out with the message and is stored on the local copy with
                    // IsSending set. When the server echoes it back as localId, the append methods
                    // find this copy and clear IsSending instead of adding a second one.
                    Guid uuid = Guid.NewGuid();
                    string str = uuid.ToString();

                    SocketConnection.SendMessage(str, SelectedContact.ServerId, SelectedContact.UniqueId, Message, TicketView);

                    SelectedContact.Messages.Add(new MessageModel
                    {
                        Id = str,
                        UserName = CurrentServer.GetInstance().Server.Server.UserName,
                        Time = DateTime.Now,
                        Message = sb.ToString(),
                        IsFirst = false,
                        IsSending = true
                    });

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // UpdateView re-inserts the contact so the list shows the changed status.
                        SelectedContact.MessageStatus = ChatColours.NEW_MESSAGE;
                        UpdateView(SelectedContact);
                    });
                }
                Message = "";
            }, null);

            // The first instance loads the chosen view; there is nothing to park yet.
            if (first)
                RestartView(false);
        }

        public static void SetTicketView(bool view)
        {
            // The flag is set even when no instance exists yet, so the first constructor then
            // loads the chosen view with RestartView(false).
            if (TicketView == view)
                return;

            TicketView = view;

            if (INSTANCE == null)
                return;

            // Parks the view being left and loads the chosen one.
            RestartView();
        }

        /// <summary>
        /// Precondition: Messages and ActiveReports hold the view opposite to TicketView. That view
        /// is parked as copies, because the originals are cleared next. The chosen view is then
        /// loaded into the bound lists, and its storage is emptied. Without park nothing is parked,
        /// so the other view's storage stays as it is.
        /// </summary>
        private static void RestartView(bool park = true)
        {
            // Setting Filter to empty runs the filter handler, which moves every hidden contact
            // back into ActiveReports, so hidden contacts are parked too. Ignore suppresses this
            // if it is still set.
            INSTANCE.Filter = "";
            ObservableCollection<MessageModel> messages;
            ObservableCollection<ContactModel> contacts;

            if (TicketView)
            {
                messages = INSTANCE.TicketMessages;
                contacts = INSTANCE.TicketContacts;
                if (park)
                {
                    INSTANCE.ReportContacts = new ObservableCollection<ContactModel>(INSTANCE.ActiveReports);
                    INSTANCE.ReportMessages = new ObservableCollection<MessageModel>(INSTANCE.Messages);
                }
            }
            else
            {
                messages = INSTANCE.ReportMessages;
                contacts = INSTANCE.ReportContacts;
                if (park)
                {
                    INSTANCE.TicketContacts = new ObservableCollection<ContactModel>(INSTANCE.ActiveReports);
                    INSTANCE.TicketMessages = new ObservableCollection<MessageModel>(INSTANCE.Messages);
                }
            }

            INSTANCE.Messages.Clear();
            INSTANCE.ActiveReports.Clear();

            foreach (MessageModel msg in messages) INSTANCE.Messages.Add(msg);
            foreach (ContactModel con in contacts) INSTANCE.ActiveReports.Add(con);

            // Leaves the shown view's storage empty, so while it is shown its contacts live only
            // in the bound lists.
            messages.Clear();
            contacts.Clear();

            // Bypasses the setter, so no change is raised and no contact is marked read.
            INSTANCE._selectedContact = null;
        }

        /// <summary>
        /// Needs a selected contact and a connected server. It sends the close request with local
        /// id -1, then removes the chat from every list.
        /// </summary>
        public static void DestroyCurrentView()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (INSTANCE == null)
                    return;

                if (INSTANCE._selectedContact == null)
                    return;

                if (CurrentServer.GetInstance().Server == null)
                    return;

                SocketConnection.SendCloseMessage(-1, INSTANCE._selectedContact.ServerId, INSTANCE._selectedContact.UniqueId, TicketView);
                DestroyChat(INSTANCE._selectedContact.UniqueId);
            });
        }

        /// <summary>
        /// Removing and re-inserting at the same index makes the collection raise change events, so
        /// the bound list shows the contact's new state. The model must be in ActiveReports:
        /// otherwise the index is -1 and Insert throws.
        /// </summary>
        public void UpdateView(ContactModel model)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Removing the item can change the bound selection. Ignore keeps that change from
                // marking the contact read, and is cleared at the end in case no change came.
                Ignore = true;

                bool wasSelected = SelectedContact != null && SelectedContact.UniqueId == model.UniqueId;
                int index = ActiveReports.IndexOf(model);

                ActiveReports.Remove(model);
                ActiveReports.Insert(index, model);

                // This assignment also passes through OnPropertyChanged while Ignore is set, so
                // restoring the selection does not mark the contact read either.
                if (wasSelected)
                    SelectedContact = model;
                Ignore = false;
            });
        }




        /// <summary>
        /// Used while the ticket view is shown, to add a report message to the parked report
        /// storage. The contact is matched case-insensitively by UniqueId, and a missing one is
        /// created.
        /// </summary>
        private static void AppendReportMessage(string localId, string uniqueIdentifier, string name, string message, string server, int serverId, int sortId)
        {
            ContactModel activeModel = null;

            foreach (ContactModel m in INSTANCE.ReportContacts)
            {
                if (m.UniqueId == null)
                    continue;

                if (!m.UniqueId.ToLower().Equals(uniqueIdentifier.ToLower()))
                    continue;

                activeModel = m;
                break;
            }

            // The staff user is recognised by the name as sent, before any server suffix. An
            // empty server leaves the name as is; otherwise "Name" becomes "Name@server".
            bool fromStaff = name.Equals(CurrentServer.GetInstance().Server.Server.UserName);
            if (server.Length > 0)
                name = name + "@" + server;

            MessageModel com = new MessageModel
            {
                Sorting = sortId,
                Message = message,
                IsFirst = false,
                IsNative = false,
                Time = DateTime.Now,
                UserName = name
            };

            ObservableCollection<MessageModel> messageset;

            // A new contact is created with the pending status, and its first message is flagged
            // IsFirst.
            if (activeModel == null)
            {
                com.IsFirst = true;
                messageset = new ObservableCollection<MessageModel>();

                activeModel = new ContactModel
                {
                    ServerId = serverId,
                    UniqueId = uniqueIdentifier,
                    UserName = "",
                    Messages = messageset,
                    MessageStatus = ChatColours.PENDING_MESSAGE
                };

                // A chat that starts with the staff user's own message keeps an empty name until
                // the other side writes.
                if (!fromStaff)
                    activeModel.UserName = name;

                INSTANCE.ReportContacts.Add(activeModel);
            }
            else
            {
                //DO NOT ASSIGN A NEW VALUE, BUT FRESH SENDER LIST
                Application.Current.Dispatcher.Invoke(() =>
                {
                    activeModel.ServerId = serverId;

                    if (!fromStaff)
                        activeModel.UserName = name;

                    activeModel.MessageStatus = ChatColours.PENDING_MESSAGE;
                });
                messageset = activeModel.Messages;
            }

            bool fresh = true;

            // A localId of "-1" skips the echo lookup, so the message is always added. Otherwise a
            // message with that Id is marked sent and the new one is dropped.
            if (!localId.Equals("-1"))
            {
                foreach (MessageModel msg in messageset)
                {
                    if (!msg.Id.Equals(localId))
                        continue;

                    fresh = false;
                    msg.IsSending = false;
                    break;
                }
            }


            if (fresh)
            {
                messageset.Add(com);
                // The list is replaced by a copy sorted ascending by Sorting. OrderBy is stable,
                // so equal values keep arrival order; for example 3, 1, 3 becomes 1, 3, 3.
                activeModel.Messages = new ObservableCollection<MessageModel>(messageset.OrderBy(m => m.Sorting));
            }
        }






        /// <summary>
        /// Used while the report view is shown, to add a ticket message to the parked ticket
        /// storage. Lookup, creation and echo handling follow AppendReportMessage.
        /// </summary>
        private static void AppendTicketMessage(string localId, string uniqueIdentifier, string name, string message, string server, int serverId, int sortId)
        {
            ContactModel activeModel = null;

            foreach (ContactModel m in INSTANCE.TicketContacts)
            {
                if (m.UniqueId == null)
                    continue;

                if (!m.UniqueId.ToLower().Equals(uniqueIdentifier.ToLower()))
                    continue;

                activeModel = m;
                break;
            }

            bool fromStaff = name.Equals(CurrentServer.GetInstance().Server.Server.UserName);
            if (server.Length > 0)
                name = name + "@" + server;

            MessageModel com = new MessageModel
            {
                Sorting = sortId,
                Message = message,
                IsFirst = false,
                IsNative = false,
                Time = DateTime.Now,
                UserName = name
            };

            ObservableCollection<MessageModel> messageset;

            if (activeModel == null)
            {
                com.IsFirst = true;
                messageset = new ObservableCollection<MessageModel>();

                activeModel = new ContactModel
                {
                    ServerId = serverId,
                    UniqueId = uniqueIdentifier,
                    UserName = "",
                    Messages = messageset,
                    MessageStatus = ChatColours.PENDING_MESSAGE
                };

                if (!fromStaff)
                    activeModel.UserName = name;

                INSTANCE.TicketContacts.Add(activeModel);
            }
            else
            {
                //DO NOT ASSIGN A NEW VALUE, BUT FRESH SENDER LIST
                Application.Current.Dispatcher.Invoke(() =>
                {
                    activeModel.ServerId = serverId;

                    if (!fromStaff)
                        activeModel.UserName = name;

                    activeModel.MessageStatus = ChatColours.PENDING_MESSAGE;
                });
                messageset = activeModel.Messages;
            }

            bool fresh = true;

            if (!localId.Equals("-1"))
            {
                foreach (MessageModel msg in messageset)
                {
                    if (!msg.Id.Equals(localId))
                        continue;

                    fresh = false;
                    msg.IsSending = false;
                    break;
                }
            }


            if (fresh)
            {
                messageset.Add(com);
                activeModel.Messages = new ObservableCollection<MessageModel>(messageset.OrderBy(m => m.Sorting));
            }
        }

        /// <summary>
        /// Searches only the ticket storage, which RestartView empties while the ticket view is
        /// shown, and compares case-sensitively, unlike the case-insensitive lookups elsewhere.
        /// </summary>
        public static bool ContainsTicket(string uniqueIdentifier)
        {
            foreach(ContactModel c in INSTANCE.TicketContacts)
            {
                if (c.UniqueId.Equals(uniqueIdentifier))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// `ticket` names the message's kind. When it differs from the shown view, the message goes
        /// to the parked storage and the UI is not touched.
        /// </summary>
        public static void AppendMessage(bool ticket, string localId, string uniqueIdentifier, string name, string message, string server, int serverId, int sortId)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if(ticket != TicketView)
                {
                    if(ticket)
                    {
                        AppendTicketMessage(localId, uniqueIdentifier, name, message, server, serverId, sortId);
                    } 
                    else
                    {
                        AppendReportMessage(localId, uniqueIdentifier, name, message, server, serverId, sortId);
                    }
                    return;
                }

                ContactModel activeModel = null;

                // Only ActiveReports is searched, so a contact currently hidden by the filter is
                // not matched here.
                foreach (ContactModel m in INSTANCE.ActiveReports)
                {
                    if (m.UniqueId == null)
                        continue;

                    if (!m.UniqueId.ToLower().Equals(uniqueIdentifier.ToLower()))
                        continue;

                    activeModel = m;
                    break;
                }

                bool fromStaff = name.Equals(CurrentServer.GetInstance().Server.Server.UserName);
                if (server.Length > 0)
                    name = name + "@" + server;

                MessageModel com = new MessageModel
                {
                    Sorting = sortId,
                    Message = message,
                    IsFirst = false,
                    IsNative = false,
                    Time = DateTime.Now,
                    UserName = name
                };

                ObservableCollection<MessageModel> messageset;

                if (activeModel == null)
                {
                    com.IsFirst = true;
                    messageset = new ObservableCollection<MessageModel>();

                    activeModel = new ContactModel
                    {
                        ServerId = serverId,
                        UniqueId = uniqueIdentifier,
                        UserName = "",
                        Messages = messageset,
                        MessageStatus = ChatColours.PENDING_MESSAGE
                    };
                    
                    if (!fromStaff)
                        activeModel.UserName = name;

                    INSTANCE.ActiveReports.Add(activeModel);
                } 
                else
                {
                    //DO NOT ASSIGN A NEW VALUE, BUT FRESH SENDER LIST
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        activeModel.ServerId = serverId;

                        if (!fromStaff)
                            activeModel.UserName = name;

                        activeModel.MessageStatus = ChatColours.PENDING_MESSAGE;

                        if (INSTANCE != null)
                            INSTANCE.UpdateView(activeModel);
                    });
                    messageset = activeModel.Messages;
                }
                
                bool fresh = true;

                if(!localId.Equals("-1"))
                {
                    foreach (MessageModel msg in messageset)
                    {
                        if (!msg.Id.Equals(localId))
                            continue;

                        fresh = false;
                        msg.IsSending = false;
                        break;
                    }
                }


                if (fresh)
                {
                    // Counts leading messages with Sorting at least sortId and inserts after them.
                    // For [5, 4, 2] and sortId 3 that gives [5, 4, 3, 2]; the reorder below then
                    // makes it [2, 3, 4, 5].
                    if(sortId != -1)
                    {
                        int index = 0;
                        foreach(MessageModel cm in messageset)
                        {
                            if (cm.Sorting < sortId)
                                break;
                            else
                                index++;
                        }
                        messageset.Insert(index, com);
                    }
                    else
                    {
                        messageset.Add(com);
                    }
                    // A sortId of -1 is appended, but this ascending reorder still places it
                    // before every positive Sorting.
                    activeModel.Messages = new ObservableCollection<MessageModel>(messageset.OrderBy(m => m.Sorting).ToList());
                }

                if (ReportWindow.INSTANCE != null)
                    ReportWindow.INSTANCE.ScrollToBottom(false);
            });
        }

        /// <summary>
        /// Needs an instance, which is used before the later null check.
        /// </summary>
        public static void DestroyChat(string uniqueIdentifier)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ContactModel activeModel = null;

                // The shown list is searched first, then the chats hidden by the filter and those
                // parked in the other view, so a closed chat cannot come back from either.
                foreach (ContactModel m in INSTANCE.ActiveReports.Concat(INSTANCE.HiddenReports).Concat(INSTANCE.TicketContacts).Concat(INSTANCE.ReportContacts))
                {
                    if (!m.UniqueId.ToLower().Equals(uniqueIdentifier.ToLower()))
                        continue;

                    activeModel = m;
                    break;
                }

                if (activeModel != null)
                {
                    // Removing from a list that does not hold the contact has no effect, so all
                    // four removals are made unconditionally.
                    INSTANCE.ActiveReports.Remove(activeModel);
                    // The filter can hide one contact several times.
                    while (INSTANCE.HiddenReports.Remove(activeModel)) { }
                    INSTANCE.TicketContacts.Remove(activeModel);
                    INSTANCE.ReportContacts.Remove(activeModel);

                    // Clearing through the setter raises the change, and a null selection marks
                    // nothing read.
                    if (INSTANCE != null && INSTANCE.SelectedContact != null && INSTANCE.SelectedContact.UniqueId.Equals(activeModel.UniqueId))
                        INSTANCE.SelectedContact = null;
                }
            });
        }


        /// <summary>
        /// A serverId of -1 means every server. Only ActiveReports is affected, so hidden and
        /// parked contacts stay.
        /// </summary>
        public static void DestroyChats(int serverId = -1)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ObservableCollection<ContactModel> removables = new ObservableCollection<ContactModel>();
                if (INSTANCE != null && INSTANCE.ActiveReports != null)
                {
                    // Contacts are collected first, because removing from ActiveReports while
                    // enumerating it would throw.
                    foreach (ContactModel m in INSTANCE.ActiveReports)
                        if (m.ServerId == serverId || serverId == -1)
                            removables.Add(m);
                }
                foreach(ContactModel m in removables)
                {
                    INSTANCE.ActiveReports.Remove(m);
                    if (INSTANCE != null && INSTANCE.SelectedContact != null && INSTANCE.SelectedContact.UniqueId.Equals(m.UniqueId))
                        INSTANCE.SelectedContact = null;
                }
                if(serverId == -1 && INSTANCE != null)
                {
                    // With every server closed, the pseudo-contacts' shared chat is cleared as
                    // well.
                    INSTANCE.Messages.Clear();
                }
            });
        }


        protected override void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // A new selection is marked read, and UpdateView re-inserts it. Its own reselection is
            // suppressed through Ignore.
            if (name.Equals("SelectedContact") && !Ignore)
            {
                if (SelectedContact != null)
                {
                    SelectedContact.MessageStatus = ChatColours.READED;
                    UpdateView(SelectedContact);
                }
            }
            else if (name.Equals("Filter") && !Ignore)
            {
                _filter = Filter;

                string filter = _filter;

                // An empty filter, or one that is "@" once spaces are removed, restores every
                // hidden contact and empties HiddenReports.
                if (_filter.Replace(" ", "").Equals("@") || _filter.Length <= 0)
                {
                    foreach (ContactModel m in HiddenReports)
                    {
                        if (!ActiveReports.Contains(m))
                            ActiveReports.Add(m);
                    }
                    HiddenReports.Clear();
                }
                else
                {
                    // "@name" keeps contacts with a message whose author starts with name, and
                    // "@s" also keeps contacts named after the staff user. Each other message
                    // hides the contact once.
                    if (_filter.StartsWith("@"))
                    {
                        filter = _filter.Substring(1);

                        ObservableCollection<string> names = new ObservableCollection<string>();

                        foreach (ContactModel c in ActiveReports)
                        {
                            if (names.Contains(c.UserName))
                                continue;

                            // For "@Bob", contact X with messages by Alice and Bob@srv is hidden
                            // for Alice's message, then restored below because Bob matched. A
                            // contact with only Alice's messages stays hidden, and one with no
                            // messages is never hidden.
                            foreach (MessageModel m in c.Messages)
                            {
                                if (m.UserName.StartsWith(filter))
                                {
                                    names.Add(c.UserName);
                                    continue;
                                }
                                if (filter.Equals("s"))
                                {
                                    if (c.UserName.Equals(CurrentServer.GetInstance().Server.Server.UserName))
                                    {
                                        names.Add(c.UserName);
                                        continue;
                                    }
                                }
                                HiddenReports.Add(c);
                            }
                        }

                        // Kept names are matched by contact UserName, so contacts sharing a name
                        // are kept together. Each duplicate entry is collected, so the removals
                        // below clear them all.
                        ObservableCollection<ContactModel> reborn = new ObservableCollection<ContactModel>();
                        foreach(ContactModel c in HiddenReports)
                        {
                            if (names.Contains(c.UserName))
                                reborn.Add(c);
                        }
                        foreach (ContactModel c in reborn)
                            HiddenReports.Remove(c);

                        foreach (ContactModel c in HiddenReports)
                            ActiveReports.Remove(c);
                    }
                    else
                    {
                        // A plain filter is a case-sensitive prefix of the contact's name. Only
                        // the empty or "@" filter restores contacts, so after "Al" a broader "A"
                        // does not bring back contacts hidden earlier.
                        foreach (ContactModel c in ActiveReports)
                        {
                            if (!c.UserName.StartsWith(filter))
                            {
                                HiddenReports.Add(c);
                                continue;
                            }
                        }

                        foreach (ContactModel c in HiddenReports)
                            ActiveReports.Remove(c);
                    }
                }  
            }

            // Clearing here makes Ignore cover at most one property change.
            if (Ignore)
                Ignore = false;

            InvokeChanged(name);
        }

        /// <summary>
        /// False shows the report view and true the ticket view; being static, the choice outlives
        /// instances.
        /// </summary>
        private static bool TicketView { get; set; } = false;
    }
}
