/*
 * View model for the job list screen: it keeps an observable list of scan jobs taken from a
 * ProjectManager and lets the user create, duplicate, edit, delete, reorder, import and export
 * them, and set which device buttons trigger which job. The list always ends with a placeholder
 * "new job" entry whose ProjectId is Guid.Empty whenever fewer than 30 real jobs exist.
 * Index-based helpers count only the real jobs, so they rely on that placeholder staying last. A
 * DeviceEventManager maps device events to projects and feeds each entry's button icon and label.
 * Whenever it or the ProjectManager is replaced, LoadJobs must run afterwards so the entries
 * reflect the new state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;
using DocumentCapture.EventInfoExtensions;
using DocumentCapture.Properties;

namespace DocumentCapture{
public class JobManagementControlViewModel: INotifyPropertyChanged
{
public event PropertyChangedEventHandler PropertyChanged;
private DeviceEventManager deviceEventManager;
private DeviceInfo device;
/// <summary>
/// Upper limit on real jobs; CanAddJob turns false at 30 and the placeholder entry is then not
/// added.
/// </summary>
private const int MaxJob = 30;
private Window parent;
public ObservableCollection<JobData> Jobs{
get;
set;
}
/// <summary>
/// Counts only entries backed by a project, skipping the placeholder, so with 5 jobs plus the
/// placeholder this returns 5.
/// </summary>
public int JobCount(){
var jobCount = 0;
foreach (var job in Jobs){if (job.ProjectId != Guid.Empty){jobCount++;}}
return jobCount;
}
public bool CanAddJob =>JobCount() < MaxJob;
/// <summary>
/// Duplicating needs both a free slot and a selected real job.
/// </summary>
public bool CanDuplicateJob =>CanAddJob && GetSelectedIndex() >= 0;
/// <summary>
/// Null-conditional comparison gives false when the event manager failed to be created.
/// </summary>
public bool EventSettingsEnabled =>deviceEventManager?.EventCount > 0;
internal ProjectManager ProjectManager{
get;
private set;
}
/// <summary>
/// The project gets a unique default title before the settings dialog opens, so the dialog shows it
/// pre-filled.
/// </summary>
public void AddNewProject(){
var pi = this.ProjectManager.CreateProject();
SetNewName(pi);
AddProject(pi, false, true);
AddNewJobButton();
}
/// <summary>
/// The placeholder is re-appended even when nothing was selected, because AddProject removes it
/// before opening the dialog.
/// </summary>
public void DuplicateProject(){
var index = GetSelectedIndex();
if (index >= 0 && index < JobCount()){
var pi = this.ProjectManager.DuplicateProject(Jobs[index].Project);
SetNewOrdinal(pi, pi.Name);
AddProject(pi, true);
UpdateToolBarProperty();
}
AddNewJobButton();
}
/// <summary>
/// Removing the placeholder while dragging keeps it from being dropped between real jobs; EndDrag
/// puts it back at the end.
/// </summary>
public void StartDrag(){DeleteNewJobButton();}
public void EndDrag(){AddNewJobButton();}
/// <summary>
/// Removes the placeholder first so that after Jobs.Add the new job sits at index JobCount()-1 and
/// can be selected there. If the dialog is cancelled, nothing is added and the caller re-adds the
/// placeholder. Any exception from storing the project, building the entry or sending the analytics
/// event is swallowed, so the new entry appears only if the failure comes after Jobs.Add.
/// </summary>
private void AddProject(ProjectInfo piNew, bool duplicate = false, bool newJob = false){
DeleteNewJobButton();                                                       
var project = EditJobSettings(piNew, duplicate, newJob);                    
if (project != null)                                                        
{                                                                           
try{                                                                         
this.ProjectManager.AddProject(project);                                     
var data = new JobData(project, this.ProjectManager);                        
SetEventInfo(project, data);                                                        
Jobs.Add(data);                                                             
SelectItem(JobCount()-1);                                                   
UpdateToolBarProperty();                                                    
// Reports job creation with the device driver name as the model.
var AnalyticsJobInfo = new DocumentCaptureCore.AnalyticsJobInfo() { Model = this.ProjectManager.Device.DriverInfo.Name, JobType = DocumentCaptureCore.GALabel.JOB_CREATE };
DocumentCaptureCore.GoogleAnalytics4Manager.GetInstance().SendJob(AnalyticsJobInfo, true);
}catch (Exception){}                                                         
}                                                                           
}
/// <summary>
/// Scans only the first JobCount() entries, which works because the placeholder is kept last;
/// returns -1 when no real job is selected.
/// </summary>
public int GetSelectedIndex(){
for (var i = 0; i < JobCount(); ++i)
{if (Jobs[i].IsSelected){return i;}}
return -1;
}
/// <summary>
/// Clears every selection first so at most one entry is selected; an out-of-range index, such as
/// -1, leaves nothing selected.
/// </summary>
private void SelectItem(int index){
foreach (var item in Jobs){item.IsSelected = false;}
if (index >= 0 && index < JobCount()){Jobs[index].IsSelected = true;}
}
/// <summary>
/// After removal the selection moves to the previous job, or stays at 0 so the next job is
/// selected. For example, deleting index 2 selects 1, and deleting index 0 selects the job that
/// moved into slot 0.
/// </summary>
public void DeleteProject(){
var index = GetSelectedIndex();
if (index >= 0 && index < JobCount()) {
var pi = Jobs[index].Project;
Jobs.RemoveAt(index);
this.ProjectManager.DeleteProject(pi);
if (index > 0) {index--;}
SelectItem(index);
try{var AnalyticsJobInfo = new DocumentCaptureCore.AnalyticsJobInfo(){ Model = this.ProjectManager.Device.DriverInfo.Name, JobType = DocumentCaptureCore.GALabel.JOB_DELETE };DocumentCaptureCore.GoogleAnalytics4Manager.GetInstance().SendJob( AnalyticsJobInfo, true );}catch( Exception ){}
}
// The deleted project may have owned device events, so the allocation is checked again and the
// list reloaded if no job owns any event.
this.ValidateEventAllocation();
UpdateToolBarProperty();
AddNewJobButton();
}
private void ValidateEventAllocation(){
// A false result means no real job owns an event, and the list is rebuilt so the button labels
// match the reassigned events.
if (!ValidateEventAllocation(this.ProjectManager, deviceEventManager)){LoadJobs();}
}
/// <summary>
/// Repairs event-to-project mapping in two passes. First, each event mapped to something other than
/// its default project and to no existing user project is reassigned: the first event goes to the
/// first user project, later ones to a null project. Second, if no user project owns any event, the
/// first event is given to the first user project. The return value reflects ownership before that
/// second-pass fix. Predefined projects never count as owners.
/// </summary>
internal static bool ValidateEventAllocation(ProjectManager projectManager, DeviceEventManager deviceEventManager){
if (deviceEventManager.EventCount > 0) {
var dummyProject = ProjectInfo.CreateNullProject();
foreach (var (evt, index) in deviceEventManager.Events.Select( (e , i) => (e, i))) {
var mapId = deviceEventManager.GetMappedProjectId(evt);
var found = projectManager.Projects.Where(p=> {return !p.Predefined && p.Id == mapId;}).Any();
if (mapId != evt.DefaultProjectId && !found){
if (index == 0){
var firstProject = projectManager.Projects.FirstOrDefault(p=> {return !p.Predefined;});
if (firstProject != null){deviceEventManager.SetProject(evt, firstProject);}
}
else{deviceEventManager.SetProject(evt, dummyProject);}
}
}
}
var needsJob = false;
foreach (var a in projectManager.Projects){
if (!a.Predefined){
// Null-conditional length treats a null result as no events.
needsJob |= (deviceEventManager.FindEventsForProject(a) ?.Length > 0);
}
}
if (needsJob == false && deviceEventManager?.EventCount > 0) {
var firstProject = projectManager.Projects.FirstOrDefault(p=> {return !p.Predefined;});
if (firstProject != null){deviceEventManager.SetProject(deviceEventManager.Events.First(), firstProject);}
}
return needsJob;
}
/// <summary>
/// Inserts the device name into the localized text and turns literal backslash-n sequences into
/// real line breaks. If formatting throws, the unformatted resource text is returned.
/// </summary>
private static string CreateCautionMessage(string device){
var message = Resources.Message_ImportCaution;
try{
var culture = CultureInfo.CurrentCulture;
message = string.Format(culture, message, device);
message = message.Replace("\\n", Environment.NewLine);
return message;
}catch (Exception){}
return message;
}
/// <summary>
/// Flow: pick a .jxz file, ask for a password only if it is encrypted, read the device name,
/// confirm, then import and rebuild the manager, events and list in that order. A
/// CryptographicException while reading the name counts as a wrong password and feeds the retry
/// throttle. The same exception during the real import shows a generic error instead. An empty
/// device name is turned into NotSupportedException and ends in the generic error message.
/// </summary>
public bool ImportJobSettings(){
var success = false;
var curDeviceName = string.Empty;
// Captured before import so the device recorded in the file can be compared afterwards.
if (this.ProjectManager != null){curDeviceName = this.ProjectManager.Device.DriverInfo.Name;}
var ofd = new Microsoft.Win32.OpenFileDialog();
ofd.Filter = Resources.String_JobExportFile + "(.jxz)|*.jxz";
if (ofd.ShowDialog(this.parent) == true)
{
var password = string.Empty;
var serializer = new JobListSerializer();
if (serializer.IsEncrypted(ofd.FileName)){
var passwordDialog = new ImportJobSettingsWindow();
// Cancelling the password prompt ends the import without a message.
if (passwordDialog.ShowDialog() != true){return false;}
password = passwordDialog.Password;
}
var failManager = new AuthFailManager();
var screen = AuthFailManager.AuthScreen.Import;
try
{
var importDeviceName = serializer.GetDeviceName(ofd.FileName, password);
// Reaching this point means the password decrypted the header, so a success is reported, which may
// still impose a wait from earlier failures.
if (serializer.IsEncrypted(ofd.FileName)){
var wait = failManager.ProcessResultAndGetWait(screen, true);
if (wait > 0){
var waitWindow = new WaitWindow(wait){Owner = Application.Current.MainWindow};
waitWindow.ShowDialog();
}
}
if (string.IsNullOrEmpty(importDeviceName)){throw (new NotSupportedException());}
var caution = CreateCautionMessage(importDeviceName);
if (MessageBox.Show(this.parent, caution, Resources.String_AppName,
MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel, ProjectUtility.GetMessageBoxOptions()) != MessageBoxResult.OK){
return false;
}
try{
importDeviceName = serializer.ImportJxzFile(ofd.FileName, password);
}
catch (CryptographicException){
MessageBox.Show(this.parent, Resources.Message_UnknownError, Resources.String_AppName,
MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
return false;
}
// The import writes to storage, so a fresh ProjectManager for the same device reloads the
// projects. The event manager must be recreated before LoadJobs because SetEventInfo reads it.
this.ProjectManager = new ProjectManager(this.ProjectManager.Device);
CreateEventManager();
LoadJobs();
// Jobs from a different scanner are accepted but the user is told which device they came from.
if (curDeviceName != importDeviceName){
caution = Resources.Message_ImportAnotherScanner;
var culture = CultureInfo.CurrentCulture;
caution = string.Format(culture, caution, importDeviceName);
caution = caution.Replace("\\n", Environment.NewLine);
MessageBox.Show(this.parent, caution, Resources.String_AppName,
MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
}
success = true;
}
catch (CryptographicException){
var wait = failManager.ProcessResultAndGetWait(screen, false);
if (wait > 0){
var waitWindow = new WaitWindow(wait){Owner = Application.Current.MainWindow};
waitWindow.ShowDialog();
}
MessageBox.Show(this.parent, Resources.Message_PasswordError, Resources.String_AppName,
MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
}
catch{
MessageBox.Show(this.parent, Resources.Message_UnknownError, Resources.String_AppName,
MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
}
}
// Runs on every path that gets past the file dialog except the early returns, so toolbar states
// match the possibly rebuilt list.
UpdateToolBarProperty();
return success;
}
private JobData CreateJobDataItem(ProjectInfo project){
var item = new JobData(project, this.ProjectManager);
return item;
}
/// <summary>
/// Order matters: the event manager needs ProjectManager.Device, and LoadJobs needs the event
/// manager for button info.
/// </summary>
public JobManagementControlViewModel(DeviceInfo device, Window window){
this.device = device;
this.parent = window;
this.ProjectManager = new ProjectManager(device);
CreateEventManager();
LoadJobs();
}
/// <summary>
/// Replaces the whole collection instead of clearing it, so the "Jobs" notification is what makes
/// the view rebind. Predefined and simple-scan projects are not shown as jobs.
/// </summary>
private void LoadJobs(){
Jobs = new ObservableCollection<JobData>();
foreach (var a in this.ProjectManager.Projects) {
if (!a.Predefined && !a.IsSimpleScan) { 
var jobData = CreateJobDataItem(a);
SetEventInfo(a, jobData);
Jobs.Add(jobData);
// These notifications go through this view model's event with the JobData as sender, because
// JobData raises change only for IsSelected.
PropertyChanged?.Invoke(Jobs[JobCount()-1], new PropertyChangedEventArgs("ButtonAssignment"));
PropertyChanged?.Invoke(Jobs[JobCount()-1], new PropertyChangedEventArgs("ButtonIcon"));
}
}
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Jobs"));
UpdateToolBarProperty();
AddNewJobButton();
}
/// <summary>
/// Builds the button badge from the first event mapped to the project. Index 3 loads "job03.png"
/// from the icons folder beside the assembly, falling back to a bundled image when that file is
/// missing. With more than one event the label becomes "..." instead of the number. Exceptions are
/// swallowed, leaving the entry's button fields unset.
/// </summary>
private void SetEventInfo(ProjectInfo project, JobData item){
try {
var codeBase = Assembly.GetExecutingAssembly().Location;
var path = Path.GetDirectoryName(codeBase);
path = Path.Combine(path, @"Resources\Icons\buttons");
var eventList = deviceEventManager.FindEventsForProject(project);
if (eventList.Length > 0) {
var uriImage = new System.Windows.Media.Imaging.BitmapImage();
uriImage.BeginInit();
var index = eventList[0].GetButtonIndex();
var iconpath = Path.Combine(path, "job" + index.ToString("D2", CultureInfo.InvariantCulture) + ".png");
if (File.Exists(iconpath)){
uriImage.UriSource = new Uri(iconpath);
}else{
uriImage.UriSource = new Uri("Resources/ButtonSettings.png", UriKind.Relative);
}
uriImage.EndInit();
// A frozen BitmapImage is read-only and can be shared across threads by WPF.
uriImage.Freeze(); 
item.ButtonIcon = uriImage;
item.ButtonAssignment = index.ToString(CultureInfo.InvariantCulture);
item.IsButtonAssignment = true;
if (eventList.Length > 1){item.ButtonAssignment = "...";}
}
else {
item.ButtonAssignment = Resources.String_ButtonNotAssigned;
item.IsButtonAssignment = false;
}
}
catch{}
}
private void CreateEventManager(){
var idTable = new EventIdTable(this.ProjectManager.Device);
// If construction throws, the previous manager is kept, or the field stays null on first creation.
try{deviceEventManager = new DeviceEventManager(idTable, this.ProjectManager.Device.DriverInfo.Name,  this.ProjectManager.Device.EventType, this.ProjectManager.Device.ModelId);}catch (Exception){}
}
/// <summary>
/// Returns the edited project, or null when the user declines the license conversion or cancels the
/// dialog. A job whose license check fails is converted to the standard edition before editing,
/// changing the passed object itself.
/// </summary>
private ProjectInfo EditJobSettings(ProjectInfo info, bool duplicate = false, bool newJob = false){
if (!DocumentCaptureCore.Utility.CheckJobLicenseStatus(this.ProjectManager.Device, info)){
if (System.Windows.MessageBox.Show(this.parent,
Resources.ERROR_EDITJOB_INVALID_LICENSE.Replace("\\n", Environment.NewLine), 
Resources.String_ChangeSettings, 
System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes, ProjectUtility.GetMessageBoxOptions()) == System.Windows.MessageBoxResult.No){
return null;
}
info.ConvertJobToStandardEdition(this.ProjectManager.Device.IsInternalOfficeSupported);
}
var dlg = new JobSettingsWindow{Owner = this.parent, ViewModel = new JobSettingsWindowViewModel(this.ProjectManager, info, duplicate, newJob)};
if (dlg.ShowDialog() == true){
// The confirmation notice is told whether events exist, presumably so it can mention button
// assignment.
if (DocumentCaptureCore.AppGlobalSettings.Instance.ShowJobCreateNotice){
var confirmationWindow = new JobCreateConfirmationWindow(EventSettingsEnabled ) {
Owner = this.parent,
};
confirmationWindow.ShowDialog();
}
return dlg.ViewModel.Project;
}
else {return null;}
}
/// <summary>
/// Tries the localized job title numbered 1 to 50 and takes the first unused one; with "1" and "2"
/// taken it picks "3". If all 50 exist, the name is left as it was.
/// </summary>
private void SetNewName(ProjectInfoBase pi){
for (var i = 0; i < 50; ++i){
var name = string.Format(CultureInfo.CurrentCulture, Resources.String_Job_Title, (i + 1).ToString(CultureInfo.CurrentCulture));
var exist = false;
foreach (var a in this.ProjectManager.Projects){if (name == a.Name){exist = true; break;}}
if (!exist){pi.Name = name; return;}
}
}
/// <summary>
/// Appends "(n)" to the given name with the first free n; duplicating "Scan" when "Scan(1)" exists
/// gives "Scan(2)", while duplicating "Scan(1)" gives "Scan(1)(1)".
/// </summary>
private void SetNewOrdinal(ProjectInfoBase pi, string jobname){
for (var i = 0; i < int.MaxValue; ++i){
var name = string.Format(CultureInfo.CurrentCulture, "{0}({1})", jobname, (i + 1).ToString(CultureInfo.CurrentCulture));
var exist = false;
foreach (var a in this.ProjectManager.Projects){if (name == a.Name){exist = true; break;}}
if (!exist){pi.Name = name; return;}
}
}
/// <summary>
/// Edits a copy of the selected project, so a cancelled dialog leaves the stored project untouched.
/// On OK the stored project is replaced and the entry rebuilt. Selection is restored because the
/// new JobData starts unselected.
/// </summary>
internal void EditProject(){
var index = GetSelectedIndex();
if (index >= 0 && index < JobCount())
{
var oldPi = new ProjectInfo(Jobs[index].Project);
var pi = EditJobSettings(oldPi);
if (pi != null) {
this.ProjectManager.ReplaceProject(oldPi, pi);
var si = index;
Jobs[index] = new JobData(pi, this.ProjectManager);
SetEventInfo(pi, Jobs[index]);
PropertyChanged?.Invoke(Jobs[index], new PropertyChangedEventArgs("ButtonAssignment"));
PropertyChanged?.Invoke(Jobs[index], new PropertyChangedEventArgs("ButtonIcon"));
SelectItem(si);
}
}
}
/// <summary>
/// Display order is written into the projects first, so the exported file keeps the on-screen
/// order. The export dialog is told whether any job holds destination account data or PDF
/// passwords. Every non-predefined project is exported, including simple-scan ones hidden from the
/// list.
/// </summary>
public void ExportJobSettings(){
UpdateDisplayOrder();
var password = string.Empty;
var dlg = new ExportJobSettingsWindow();
dlg.Owner = this.parent;
dlg.HasDestinationAccountInfo = HasDestinationAccountInfo();
dlg.HasPdfSecuritySettings = HasPdfSecuritySettings();
if (dlg.ShowDialog() != true){return;}
password = dlg.Password;
var ofd = new Microsoft.Win32.SaveFileDialog();
ofd.Filter = Resources.String_JobExportFile + "(.jxz)|*.jxz";
if (ofd.ShowDialog(this.parent) == true)
{
var fileName = ofd.FileName;
var dstProjects = new List<ProjectInfo>();
foreach (var a in this.ProjectManager.Projects){
if (!a.Predefined) {dstProjects.Add(a);}
}
var serializer = new JobListSerializer();
try{serializer.ExportJxzFile(dstProjects.ToArray(), this.ProjectManager.Device, this.ProjectManager.CurrentDeviceDir, fileName, password, deviceEventManager, this.ProjectManager);
}
catch{
MessageBox.Show(this.parent, Resources.Message_UnknownError, Resources.String_AppName,
MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
}
}
}
/// <summary>
/// Stores each real job's list position as its OrderHint, starting at 0.
/// </summary>
public void UpdateDisplayOrder(){
var displayOrderHint = 0;
for (var i = 0; i < JobCount(); i++){
Jobs[i].Project.OrderHint = displayOrderHint;
displayOrderHint++;
}
}
/// <summary>
/// Guid.Empty clears the selection without selecting anything.
/// </summary>
internal void UpdateSelection(Guid projectId) {
foreach (var j in Jobs){j.IsSelected = false;}
if (projectId != Guid.Empty) {
for (var index = 0; index < JobCount(); index++) {
if (Jobs[index].ProjectId == projectId){Jobs[index].IsSelected = true;}
}
}
UpdateToolBarProperty();
}
private void UpdateToolBarProperty(){
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanMoveUpProject"));
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanMoveDownProject"));
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanAddJob"));
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDuplicateJob"));
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanDeleteJob"));
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanEditJob"));
}
public bool CanMoveUpProject =>GetSelectedIndex() > 0;
/// <summary>
/// Also false when nothing is selected, because GetSelectedIndex() is then -1.
/// </summary>
public bool CanMoveDownProject =>JobCount() > 0 && GetSelectedIndex() < JobCount() -1 && (GetSelectedIndex() >= 0);
/// <summary>
/// The last remaining job cannot be deleted.
/// </summary>
public bool CanDeleteJob =>GetSelectedIndex() >= 0 && GetSelectedIndex() < JobCount()&& JobCount() > 1;
public bool CanEditJob =>GetSelectedIndex() >= 0 && GetSelectedIndex() < JobCount()&& JobCount() > 0;
/// <summary>
/// Swaps the selected job with its neighbour above and keeps it selected.
/// </summary>
internal void MovePreviousProject(){
if (CanMoveUpProject){
var i = GetSelectedIndex();
var movedJob = Jobs[i];
Jobs[i] = Jobs[i - 1];
Jobs[i - 1] = movedJob;
SelectItem(i - 1);
UpdateToolBarProperty();
}
}
/// <summary>
/// Mirror of MovePreviousProject; CanMoveDownProject keeps i + 1 within the real jobs, so the
/// placeholder is never swapped.
/// </summary>
internal void MoveNextProject(){
if (CanMoveDownProject){
var i = GetSelectedIndex();
var movedJob = Jobs[i];
Jobs[i] = Jobs[i + 1];
Jobs[i + 1] = movedJob;
SelectItem(i + 1);
UpdateToolBarProperty();
}
}
/// <summary>
/// A null position, for example a drop outside any slot, does nothing.
/// </summary>
internal void MoveProject(int? position){
if (position.HasValue){
var index = position.Value;
var si = GetSelectedIndex();
Jobs.Move(si, index);
SelectItem(index);
UpdateToolBarProperty();
}
}
/// <summary>
/// The dialog edits a clone, so cancelling discards the changes. On OK the edited manager is
/// adopted, the list rebuilt and the allocation repaired. Display order is saved first so the
/// dialog can list jobs in screen order.
/// </summary>
internal void ShowEventSettings(Window owner){
UpdateDisplayOrder();
var evtMgr = (DeviceEventManager)deviceEventManager.Clone();
var prtMgr = this.ProjectManager;
var dlg = new EventSettingsWindow(evtMgr, prtMgr, this.ProjectManager.Device?.DeviceStting?.IsSimpleScanButtonAssignEnabled ?? false);
dlg.Owner = owner;
if (dlg.ShowDialog() == true){
deviceEventManager = dlg.ViewModel.EventManager;
LoadJobs();
this.ValidateEventAllocation();
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Jobs"));
}
}
internal void SaveEventSettings(){
// Persists the current mapping; nothing happens if the event manager was never created.
deviceEventManager?.Save();
}
/// <summary>
/// Removes the last entry without a project; the list should hold at most one.
/// </summary>
private void DeleteNewJobButton(){
int index = -1;
for (int i = 0; i < Jobs.Count; i++){
if(Jobs[i].ProjectId == Guid.Empty){
index = i;
}
}
if (index >= 0){
Jobs.RemoveAt(index);
}
}
/// <summary>
/// Removes any existing placeholder first so repeated calls never stack two, then appends one only
/// while a slot is free.
/// </summary>
private void AddNewJobButton(){
DeleteNewJobButton();
if (this.CanAddJob){
var dummy = JobData.CreateNewButtonJob();
Jobs.Add(dummy);
}
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Jobs"));
UpdateToolBarProperty();
}
/// <summary>
/// True if any real job's destination needs protecting on export.
/// </summary>
private bool HasDestinationAccountInfo(){
if (this.Jobs.Count < 1){return false;}
foreach (var job in this.Jobs){
if (job.ProjectId == Guid.Empty) {continue;}
if (this.HasExportProtectionRequiredInfo(job.Project)){return true;}
}
return false;
}
private bool HasPdfSecuritySettings(){
if (this.Jobs.Count < 1){return false;}
foreach (var job in this.Jobs){
if (job.ProjectId == Guid.Empty) {continue;}
if (IsPdfPassword(job)){return true;}
}
return false;
}
/// <summary>
/// Looks for a non-empty open or permissions password in the job's PDF settings.
/// </summary>
private bool IsPdfPassword(JobData job){
var keys = new string[] { "OpenEncryptPassword", "PrivilegesEncryptPassword" };
foreach (var key in keys)
{
var password = job.Project.ScanProfile.SaveSettings.FileFormatSettings.GetData(SaveFormat.PDF, key, string.Empty);
if (!string.IsNullOrEmpty(password)) { return true; }
}
return false;
}
/// <summary>
/// Returns false when there is clearly nothing to protect: no action, an empty type, no saved
/// action file, or an action that cannot be created. Returns true when it cannot tell, either
/// because the action does not expose the provider interface or because a step throws. Otherwise it
/// asks the provider using the action's saved file.
/// </summary>
private bool HasExportProtectionRequiredInfo(ProjectInfo project)
{
if (project?.Action == null){return false;}
if (project.Action.TypeId == Guid.Empty){return false;}
try
{
var filePath = Path.Combine(this.ProjectManager.ActionDataStore.Location, project.Action.Uid + ".xml");
if (!File.Exists(filePath)){return false;}
var act = this.ProjectManager.ActionDataStore.CreateAction(project.Action.TypeId, project.Action.Uid);
if (act == null){return false;}
if (!(act is Mivolix.Action.IExportProtectionInfoProvider provider)){return true;}
return provider.HasExportProtectionRequiredInfo(filePath);
}
catch (Exception){return true;}
}
/// <summary>
/// One row in the job list, either a real job wrapping a ProjectInfo or the placeholder "new job"
/// entry. Display values are read from the project when the view asks for them.
/// </summary>
public class JobData: INotifyPropertyChanged{
public event PropertyChangedEventHandler PropertyChanged;
private ProjectManager projectManager;
private ProjectInfo project;
private bool isSelected;
public bool IsNewJobButton{
get;
set;
}
/// <summary>
/// Summary_PresetIndex holds the number of log output keys, as invariant text, only when log
/// creation is on; otherwise it stays empty.
/// </summary>
internal JobData(ProjectInfo info, ProjectManager projectManager){
this.projectManager = projectManager;
this.project = info;
this.JobName = project?.Name  ?? string.Empty;
this.JobIcon = ApplicationUtility.LoadJobIconData(info);
this.Color = DocumentCapture.Utility.JobButtonColor.GetRgbString(info.JobColorIndex);
this.Summary_PresetIndex = "";
if (info.LogSettings != null ? info.LogSettings.CreateLog : false)
{this.Summary_UseIndex = info.LogSettings.CreateLog;string[] keys = info.LogOutputSettings.GetKeys(); 
if(keys != null)
this.Summary_PresetIndex = keys.Length.ToString(CultureInfo.InvariantCulture);
}
else{this.Summary_UseIndex = info.LogSettings != null ? info.LogSettings.CreateLog : false;}
}
/// <summary>
/// Used only for the placeholder: project stays null, which is what makes ProjectId return
/// Guid.Empty.
/// </summary>
private JobData(){}
public static JobData CreateNewButtonJob(){
return new JobData(){
JobName = Resources.NewJobButton_Text,
IsNewJobButton = true,
};
}
public Guid ProjectId => project?.Uid ?? Guid.Empty;
public ProjectInfo Project=> project;
public string JobName{
get;
set;
}
public System.Windows.Media.ImageSource ButtonIcon{
get;
set;
}
public string ButtonAssignment{
get;
set;
}
public bool IsButtonAssignment{
get;
set;
}
/// <summary>
/// Only this property raises PropertyChanged from JobData itself.
/// </summary>
public bool IsSelected{
get => this.isSelected;
set{
isSelected = value;
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
}
}
public System.Windows.Media.ImageSource JobIcon{
get;
set;
}
public string Color{
get;
set;
}
public string FileName{
get{
// The form-name item is refreshed before the naming scheme is turned into text.
project?.ScanProfile?.SaveSettings?.FileNamingScheme?.SetFormNameItem();
return project?.ScanProfile?.SaveSettings?.FileNamingScheme?.ToString()  ?? string.Empty;
}
}
/// <summary>
/// A missing source defaults to duplex ADF, which is shown as flatbed on devices that support only
/// flatbed.
/// </summary>
public string DocumentSource{
get{
var source = project?.ScanProfile?.DocumentSource ?? DocumentCapture.DocumentSource.DuplexADF;
if (source == DocumentCapture.DocumentSource.DuplexADF){
if (DocumentCapture.Utility.Utilities.IsOnlyFlatbedSupported(this.projectManager.Device.Capability)){
source = DocumentCapture.DocumentSource.Flatbed;
}
}
return PropertyFormatter.GetString(source, projectManager.Device);
}
}
/// <summary>
/// Auto-detect is shown as the default paper size on devices without automatic size detection.
/// </summary>
public string PaperSize{
get{
var ps = project?.ScanProfile?.PaperSize ?? DocumentCapture.PaperSize.AutoDetect;
if (ps == DocumentCapture.PaperSize.AutoDetect){
if (!DocumentCapture.Utility.Utilities.IsSupportAutoSizeDetection(this.projectManager.Device.Capability))
{
ps = DocumentCapture.Utility.Utilities.GetDefaultPaperSize();
}
}
return PropertyFormatter.GetString(ps);
}
}
public string ImageType => PropertyFormatter.GetString(project?.ScanProfile?.ImageType ?? DocumentCapture.ImageType.Color, project?.ScanProfile?.CustomDSData);
public string FileType => PropertyFormatter.GetString(project?.ScanProfile?.SaveSettings?.Format ?? SaveFormat.BMP);
public string SaveLocation => project?.ScanProfile?.SaveSettings?.GetSaveFolder() ?? string.Empty;
/// <summary>
/// Maps the active job separation filter type to its label, showing "Off" when separation is
/// disabled or the filter type is not one of those listed.
/// </summary>
public string Separator{
get{
if(project?.ScanProfile?.SaveSettings?.JobSeparationSettings?.UseJobSeparation == true){
var currentFilter = project?.ScanProfile?.SaveSettings?.JobSeparationSettings?.CurrentFilter?.TypeId;
if(currentFilter == FixedPageFilterSetting.GetTypeId()){
return Resources.SeparatorType_FixedPage;
}
else if(currentFilter == BlankPageFilterSetting.GetTypeId()){
return Resources.SeparatorType_BlankPage;
}
else if(currentFilter == BarcodeFilterSetting.GetTypeId()){
return Resources.SeparatorType_BarcodePage;
}
else if(currentFilter == OcrFilterSetting.GetTypeId()){
return Resources.SeparatorType_OcrPage;
}
else if(currentFilter == FormFilterSetting.GetTypeId()){
return Resources.SeparatorType_FormPage;
}
else if(currentFilter == SizeFilterSetting.GetTypeId()){
return Resources.SeparatorType_FileSize;
}
else if(currentFilter == PatchCodeFilterSetting.GetTypeId()){
return Resources.SeparatorType_PatchCode;
}
else{
return Resources.String_Off;
}
}
else{
return Resources.String_Off;
}
}
}
/// <summary>
/// Looks up the action manager by type id; an empty string when there is no action or no matching
/// manager.
/// </summary>
public string DestinationType => this.projectManager?.ActionDataStore?.GetActionManager(project?.Action?.TypeId ?? Guid.Empty)?.Name ?? string.Empty;
/// <summary>
/// Null, not empty, when the action cannot be created, for example for the placeholder row.
/// </summary>
public string DestinationName{
get{
var act = this.projectManager?.ActionDataStore?.CreateAction(project?.Action?.TypeId ?? Guid.Empty, project?.Action?.Uid ?? Guid.Empty);
if (act == null){return null;}
return act.Name;
}
}
public bool Summary_UseIndex {
get;
set;
}
public string Summary_PresetIndex {
get;
set;
}
}
}
}
