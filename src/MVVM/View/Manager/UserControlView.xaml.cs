/*
 * Keeps a combo box of server users and a set of permission checkboxes in step with the static
 * Clients list. Clients outlives any single view and is replayed into each new view by its
 * constructor. Combo items are matched to models only by the text Name@UUID, so every selection
 * handler rebuilds that text and scans Clients for it. List and combo changes run through
 * Application.Current.Dispatcher.Invoke, so they work from any thread, including the socket
 * callbacks here. Deleting removes a user locally only after the server answers true. Checkbox and
 * group edits stay on the in-memory model until Save_Click sends it with update_user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CallAdmin.Core;
using CallAdmin.Core.RemoteServer;
using CallAdmin.Core.Socket;
using CallAdmin.MVVM.Model.Server;
using SocketIOClient;
using System.Linq;

namespace CallAdmin.MVVM.View.Manager
{
    public partial class UserControlView : UserControl
    {
        /// <summary>
        /// Set by each constructor, so it always refers to the most recently created view.
        /// </summary>
        public static UserControlView INSTANCE { get; set; }

        /// <summary>
        /// Static, so it persists when the view is recreated. MapClients replaces its contents,
        /// AppendClient adds by Id, and RemoveClient and RemoveUUID drop single entries.
        /// </summary>
        public static readonly ObservableCollection<ServerClientModel> Clients = new ObservableCollection<ServerClientModel>();
        /// <summary>
        /// Read here only by UserGroup_SelectionChanged, which matches the selected group text
        /// against Name while ignoring case.
        /// </summary>
        public static readonly ObservableCollection<ServerGroupModel> Groups = new ObservableCollection<ServerGroupModel>();

        public UserControlView()
        {
            InitializeComponent();
            INSTANCE = this;

            // A new view starts with an empty combo box, so the existing list is replayed into it.
            // The copy into an array is needed because MapClients clears Clients before adding the
            // passed models back.
            if (Clients.Count > 0)
            {
                ServerClientModel[] clients = new ServerClientModel[Clients.Count];

                var count = 0;
                foreach (var client in Clients)
                {
                    clients[count++] = client;
                }
                MapClients(clients);
            }

        }

        /// <summary>
        /// Takes a snapshot first because RemoveClient removes from Clients, and changing a
        /// collection while enumerating it throws. Passing false skips delete_user, so users are
        /// dropped only locally.
        /// </summary>
        public void RemoveAll()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ServerClientModel[] clients = new ServerClientModel[Clients.Count];

                var count = 0;
                foreach (var client in Clients)
                {
                    clients[count++] = client;
                }

                foreach (var client in clients)
                {
                    RemoveClient(client, false);
                }
            });
        }

        /// <summary>
        /// Rebuilds both Clients and the combo box from the given array. A disabled, selected
        /// placeholder goes in first, so right after this call index 0 is not a user.
        /// </summary>
        public void MapClients(ServerClientModel[] clients)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Clients.Clear();

                ServerClients.Items.Clear();

                // Disabled, so the user cannot pick it again. Its text matches no Name@UUID label,
                // so every handler treats it as no selection.
                ComboBoxItem empty = new ComboBoxItem()
                {
                    Foreground = new SolidColorBrush(System.Windows.Media.Colors.White),
                    Content = "-- SELECT USER --",
                    IsEnabled = false,
                    IsSelected = true
                };

                ServerClients.Items.Add(empty);
                foreach (ServerClientModel client in clients)
                {
                    Clients.Add(client);
                    var clientItem = new ComboBoxItem()
                    {
                        Foreground = new SolidColorBrush(System.Windows.Media.Colors.White),
                        Content = client.Name + "@" + client.UUID,
                        IsSelected = false
                    };
                    ServerClients.Items.Add(clientItem);
                }
            });
        }

        /// <summary>
        /// Finds the combo item by its Name@UUID label and decides what to select afterwards. With
        /// server true, nothing changes until delete_user answers. If the first response value is
        /// true, the user is removed locally. If it is false, a message box is shown and the list
        /// and selection stay as they were. If no label matches, nothing happens.
        /// </summary>
        public void RemoveClient(ServerClientModel client, bool server = true)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ComboBoxItem toRemove = null;
                ComboBoxItem toSelect = ServerClients.SelectedItem as ComboBoxItem;

                foreach (ComboBoxItem item in ServerClients.Items)
                {
                    if (item.Content.Equals(client.Name + "@" + client.UUID))
                    {
                        toRemove = item;
                        break;
                    }
                }

                // If the user being removed is the selected item, the item just above it is
                // selected instead. For example, removing the selected item at index 3 selects
                // index 2, which keeps its index after index 3 is removed.
                if (toRemove == toSelect)
                {
                    toSelect = ServerClients.Items.GetItemAt(ServerClients.SelectedIndex - 1) as ComboBoxItem;
                }

                if (toRemove != null)
                {
                    if (!server)
                    {
                        TriggerRemove(client, toRemove, toSelect);
                    }
                    else
                    {
                        // toRemove and toSelect are captured now, so the callback acts on the
                        // items as they were when the request was sent.
                        SocketConnection.Trigger("delete_user", client.UUID,
                            (SocketIOResponse result) =>
                            {
                                var status = result.GetValue<bool>(0);
                                if (status)
                                {
                                    TriggerRemove(client, toRemove, toSelect);
                                }
                                else
                                {
                                    MessageBox.Show("Could not remove user " + client.Name);
                                }
                            });
                    }
                }
            });
        }

        /// <summary>
        /// With local true, the edit came from this view. The model is sent as update_user, the
        /// answer is only reported in a message box, and Clients is left as it is. With local
        /// false, the stored entry for that UUID is replaced by the given model, so a changed Name
        /// shows in its label.
        /// </summary>
        public void UpdateClient(ServerClientModel model, bool local = false)
        {
            if (local)
            {
                SocketConnection.Trigger("update_user", model.ToJson(false),
                    (SocketIOResponse response) =>
                    {
                        bool result = response.GetValue<bool>(0);
                        if (result)
                        {
                            MessageBox.Show("Successfully modified user " + model.Name);
                        }
                        else
                        {
                            MessageBox.Show("The server rejected the change of " + model.Name);
                        }

                    });
            }
            else
            {
                // This must run first because AppendClient skips a model whose Id is already in
                // Clients. A stale entry with the same Id would otherwise block the update.
                RemoveUUID(model.UUID);
                AppendClient(model);
            }
        }

        /// <summary>
        /// Does the same local removal as RemoveClient with server false, but finds the user by
        /// UUID alone. The stored model's Name is used to build the label, so a caller's copy with
        /// a new Name still finds the old item. An unknown UUID does nothing.
        /// </summary>
        public void RemoveUUID(string uuid)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ServerClientModel target = null;
                foreach (ServerClientModel client in Clients)
                {
                    if (client.UUID == uuid)
                    {
                        target = client;
                        break;
                    }
                }

                if (target != null)
                {
                    ComboBoxItem toRemove = null;
                    ComboBoxItem toSelect = ServerClients.SelectedItem as ComboBoxItem;

                    // Uses target's Name rather than any caller's Name, because the label was
                    // built when the stored model was added.
                    foreach (ComboBoxItem item in ServerClients.Items)
                    {
                        if (item.Content.Equals(target.Name + "@" + target.UUID))
                        {
                            toRemove = item;
                            break;
                        }
                    }

                    if (toRemove == toSelect)
                    {
                        toSelect = ServerClients.Items.GetItemAt(ServerClients.SelectedIndex - 1) as ComboBoxItem;
                    }

                    if (toRemove != null)
                    {
                        TriggerRemove(target, toRemove, toSelect);
                    }
                }
            });
        }

        /// <summary>
        /// Removes the user from Clients and the combo box, then applies the selection the caller
        /// chose before the removal.
        /// </summary>
        private void TriggerRemove(ServerClientModel client, ComboBoxItem toRemove, ComboBoxItem toSelect)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Clients.Remove(client);
                ServerClients.Items.Remove(toRemove);
                ServerClients.SelectedItem = toSelect;
            });
        }

        /// <summary>
        /// Adds a user only when no entry has the same Id, so a repeated announcement of one user
        /// is ignored. Unlike MapClients, it leaves the placeholder and the current selection
        /// alone.
        /// </summary>
        public void AppendClient(ServerClientModel client)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                bool isNew = true;
                foreach (var c in Clients)
                {
                    if (c.Id == client.Id)
                    {
                        isNew = false;
                        break;
                    }
                }
                if (isNew)
                {
                    Clients.Add(client);
                    var clientItem = new ComboBoxItem()
                    {
                        Foreground = new SolidColorBrush(System.Windows.Media.Colors.White),
                        Content = client.Name + "@" + client.UUID,
                        IsSelected = false
                    };
                    ServerClients.Items.Add(clientItem);
                }
            });
        }


        /// <summary>
        /// The checkbox's Name doubles as the permission id added to the selected user's own
        /// permissions, unless it is there already. The change stays in memory until Save sends
        /// it.
        /// </summary>
        private void UserPermissions_OnCheck(object sender, RoutedEventArgs e)
        {
            var selected = ServerClients.SelectedItem as ComboBoxItem;
            if (selected != null)
            {
                ServerClientModel selectedClient = null;
                foreach (var s in Clients)
                {
                    var text = s.Name + "@" + s.UUID;
                    if (selected.Content != null && selected.Content.Equals(text))
                    {
                        selectedClient = s;
                        break;
                    }
                }

                CheckBox cb = sender as CheckBox;

                // Ticking in code when a user is selected raises this too, so an id already
                // present is not added again.
                if (selectedClient != null && Array.IndexOf(selectedClient.Permissions, cb.Name) < 0)
                {
                    string[] permissions = selectedClient.Permissions;
                    // The array is replaced rather than resized: all existing ids are copied and
                    // the new one goes last. For example, [a, b] ticking c gives [a, b, c].
                    string[] new_permissions = new string[permissions.Length + 1];

                    var count = 0;
                    foreach (var p in permissions)
                    {
                        new_permissions[count++] = p;
                    }

                    new_permissions[new_permissions.Length - 1] = cb.Name;

                    selectedClient.Permissions = new_permissions;
                    Console.WriteLine(selectedClient.ToJson(true));
                }
            }
        }

        /// <summary>
        /// Mirror of the check handler. It removes cb.Name only if present, so unticking a box for
        /// an id the user lacks does nothing. The new array is one shorter; for example, [a, b, c]
        /// unticking b gives [a, c]. Nothing is sent until Save_Click.
        /// </summary>
        private void UserPermissions_OnUnCheck(object sender, RoutedEventArgs e)
        {
            ComboBoxItem selected = ServerClients.SelectedItem as ComboBoxItem;
            if (selected != null)
            {
                ServerClientModel selectedClient = null;
                foreach (ServerClientModel s in Clients)
                {
                    var text = s.Name + "@" + s.UUID;
                    if (selected.Content != null && selected.Content.Equals(text))
                    {
                        selectedClient = s;
                        break;
                    }
                }

                CheckBox cb = sender as CheckBox;

                if (selectedClient != null && Array.IndexOf(selectedClient.Permissions, cb.Name) >= 0)
                {
                    string[] permissions = selectedClient.Permissions;
                    string[] new_permissions = new string[permissions.Length - 1];

                    var count = 0;
                    foreach (var p in permissions)
                    {
                        if (p != cb.Name)
                        {
                            new_permissions[count++] = p;
                        }
                    }

                    selectedClient.Permissions = new_permissions;
                    Console.WriteLine(selectedClient.ToJson(true));
                }
            }
        }

        /// <summary>
        /// Resolves the selected label back to a model and requests deletion through RemoveClient's
        /// default server = true. The placeholder and unknown labels match no model and are
        /// ignored.
        /// </summary>
        private void Del_Click(object sender, RoutedEventArgs e)
        {
            var selected = ServerClients.SelectedItem as ComboBoxItem;
            if (selected != null)
            {
                ServerClientModel cl = null;
                foreach (var c in Clients)
                {
                    var text = c.Name + "@" + c.UUID;
                    if (selected.Content != null && selected.Content.Equals(text))
                    {
                        cl = c;
                        break;
                    }
                }

                if (cl != null)
                {
                    RemoveClient(cl);
                }
            }
        }

        /// <summary>
        /// Sends the selected user's in-memory model, including ticked permissions and a changed
        /// Group, through UpdateClient with local true.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var selected = ServerClients.SelectedItem as ComboBoxItem;
            if (selected != null)
            {
                ServerClientModel cl = null;
                foreach (var c in Clients)
                {
                    var text = c.Name + "@" + c.UUID;
                    if (selected.Content != null && selected.Content.Equals(text))
                    {
                        cl = c;
                        break;
                    }
                }

                if (cl != null)
                {
                    UpdateClient(cl, true);
                }
            }
        }

        /// <summary>
        /// Loads the selected user into the editor. For each known permission, the box whose Uid is
        /// the permission id shows the user's own grant, and the box whose Uid is "g-" plus the id
        /// shows the group's grant. Boxes that FindUid cannot find are skipped.
        /// </summary>
        private void ServerClients_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = ServerClients.SelectedItem as ComboBoxItem;

            if (selected != null)
            {
                ServerClientModel selectedClient = null;
                foreach (var c in Clients)
                {
                    var text = c.Name + "@" + c.UUID;
                    if (selected.Content != null && selected.Content.Equals(text))
                    {
                        selectedClient = c;
                        break;
                    }
                }

                if (selectedClient != null)
                {
                    // Collects the union of user and group permissions without duplicates, used
                    // only for the BuildBinary log line. A permission is counted only when its box
                    // was found, because the adds sit inside the null checks.
                    ObservableCollection<string> permissions = new ObservableCollection<string>();
                    ServerGroupModel group = selectedClient.Group;

                    foreach (var p in Permission.GetKnownPermissions())
                    {
                        var id = Permission.GetId(p);
                        var checkbox = FindUid(this, id) as CheckBox;
                        var gCheckbox = FindUid(this, "g-" + id) as CheckBox;

                        if (checkbox != null)
                        {
                            if (selectedClient.HasClientPermission(p))
                            {
                                permissions.Add(p);

                                checkbox.IsChecked = true;
                            }
                            else
                            {
                                checkbox.IsChecked = false;
                            }
                        }

                        if (gCheckbox != null)
                        {
                            if (group.HasPermission(p))
                            {
                                if (!permissions.Contains(p))
                                {
                                    permissions.Add(p);
                                }

                                gCheckbox.IsChecked = true;

                            }
                            else
                            {
                                gCheckbox.IsChecked = false;
                            }
                        }
                    }

                    // FindName resolves an element's x:Name, so a group's combo item is found only
                    // if it is named exactly after group.Name. If there is no match, UserGroup
                    // keeps its current selection.
                    var groupid = this.FindName(group.Name) as ComboBoxItem;

                    if (groupid != null)
                    {
                        UserGroup.SelectedItem = groupid;
                    }

                    Console.WriteLine("Usabe permissions: {0}",
                        Permission.BuildBinary(permissions.ToArray()));
                }
            }
        }


        /// <summary>
        /// Finds the Groups entry whose Name equals the selected group text while ignoring case, so
        /// "Admin" matches "admin". It then refreshes the "g-" boxes from that group and assigns
        /// the group to the selected user in memory, where Save_Click later sends it. If no group
        /// matches, neither the boxes nor the user change.
        /// </summary>
        private void UserGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = ServerClients.SelectedItem as ComboBoxItem;
            var selected_group = UserGroup.SelectedItem as ComboBoxItem;

            if (selected_group != null && selected != null)
            {
                ServerClientModel selectedClient = null;
                foreach (var c in Clients)
                {
                    var text = c.Name + "@" + c.UUID;
                    if (selected.Content != null && selected.Content.Equals(text))
                    {
                        selectedClient = c;
                        break;
                    }
                }

                if (selectedClient != null)
                {
                    ServerGroupModel group = null;
                    foreach (var g in Groups)
                    {
                        var gText = g.Name.ToLower();
                        if (selected_group.Content != null &&
                            selected_group.Content.ToString().ToLower().Equals(gText))
                        {
                            group = g;
                            break;
                        }
                    }

                    if (group != null)
                    {
                        foreach (var p in Permission.GetKnownPermissions())
                        {
                            var id = Permission.GetId(p);
                            var gCheckbox = FindUid(this, "g-" + id) as CheckBox;

                            if (gCheckbox != null)
                            {
                                Console.WriteLine("g-{0} ({1}) points to {2}",
                                    id, p, gCheckbox.Content);

                                if (group.HasPermission(p))
                                {
                                    gCheckbox.IsChecked = true;
                                }
                                else
                                {
                                    gCheckbox.IsChecked = false;
                                }
                            }
                            else
                            {
                                Console.WriteLine("Group element for permission id {0} ({1}) was null",
                                    id, p);
                            }
                        }

                        // Here we update our selected clients group to new group
                        selectedClient.Group = group;
                    }
                }
            }
        }


        /// <summary>
        /// Depth-first search for the first element with the given Uid, returning null when none
        /// matches. After a node's visual children, it also searches a ContentControl's Content,
        /// which reaches content that is not among the visual children.
        /// </summary>
        public UIElement FindUid(DependencyObject parent, string uid)
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var el = VisualTreeHelper.GetChild(parent, i) as UIElement;
                if (el != null)
                {
                    if (el.Uid == uid)
                        return el;

                    el = this.FindUid(el, uid);
                    if (el != null)
                    {
                        return el;
                    }
                }
            }

            if (parent is ContentControl)
            {
                var el = ((ContentControl)parent).Content as UIElement;
                if (el != null)
                {
                    if (el.Uid == uid)
                        return el;

                    var result = this.FindUid(el, uid);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }
    }
}
