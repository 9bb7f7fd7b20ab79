/*
 * Defines symbolic names for user interface strings, together with a resolver that works only on
 * int ids. Neither resolver method accepts the StringEnum type, so a member must be cast to int
 * before it is passed in. The enum therefore serves only as a source of numbers, and the two types
 * are linked solely by those numeric values.
 */
namespace Calrara.App.Services
{
    /// <summary>
    /// The members have no explicit values, so C# numbers them from 0 in declaration order:
    /// version_number is 0, story_edit_load_error is 1 and error_cant_create_story is 2. Inserting,
    /// removing or reordering a member shifts the number of every member after it, which changes
    /// what any stored or hard-coded int refers to.
    /// </summary>
    public enum StringEnum
    {
        version_number,
        story_edit_load_error,
        error_cant_create_story,
        unsaved_dialog_title,
        unsaved_dialog_message,
        unsaved_dialog_ok_text,
        unsaved_dialog_cancel_text,
        error_dialog_ok_text,
        error_sign_in,
        error_cant_create_account,
        story_list_load_error,
        story_video_load_error,
        story_mark_for_upload_error,
        story_delete_error,
        story_detail_load_error,
        delete_sure_dialog_title,
        delete_sure_dialog_message,
        delete_sure_dialog_cancel_text,
        delete_sure_dialog_ok_text,
        upload_sure_dialog_title,
        upload_sure_dialog_message,
        upload_sure_dialog_ok_text,
        upload_sure_dialog_cancel_text,
        upload_sure_dialog_add_text,
        guest_add_recipient_text,
        upload_sure_dialog_require_contact,
        no_contacts_available,
        guest_no_contacts_available,
        error_cant_create_contact,
        error_contact_attach,
        error_contact_nickname,
        error_contact_email_unique,
        error_contact_email_malformed,
        error_contact_email,
        error_contact_confirm_email,
        error_contact_confirm_email_match,
        error_contact_age_required,
        upload_complete_message,
        upload_failed_message,
        upload_pending_message,
        contact_upload_error,
        story_upload_error,
        delete_upload_sure_dialog_title,
        delete_upload_sure_dialog_message,
        delete_upload_sure_dialog_ok_text,
        delete_upload_sure_dialog_cancel_text,
        upload_no_wifi_dialog_title,
        upload_no_wifi_dialog_message,
        upload_no_wifi_dialog_ok_text,
        upload_now_sure_dialog_title,
        upload_now_sure_dialog_message,
        upload_now_sure_dialog_ok_text,
        upload_now_sure_dialog_cancel_text,
        unauthorized_dialog_title,
        unauthorized_dialog_message,
        unauthorized_ok_text,
        error_new_account_first_name,
        error_new_account_last_name,
        error_new_account_email_required,
        error_new_account_email_malformed,
        error_new_account_phone_number,
        error_new_account_zip_code,
        error_camera_attach,
        error_camera_start_recording,
        video_edit_load_error,
        error_cant_create_video,
        video_clip_sure_dialog_title,
        video_clip_sure_dialog_message,
        video_clip_sure_dialog_ok_text,
        video_clip_sure_dialog_cancel_text,
        signin_no_wifi_dialog_title,
        signin_no_wifi_dialog_message,
        signin_no_wifi_dialog_ok_text,
        signin_connecting_idme_title,
        signin_connecting_idme_message,
        signin_connect_idme_cancel_text,
        signin_cant_connect_idme_title,
        signin_cant_connect_idme_message,
        signin_cant_connect_idme_ok_text,
        signout_dialog_title,
        signout_dialog_message,
        signout_ok_text,
        signout_cancel_text,
        save_picture_failed,
        title_story_new,
        error_guest_contact_attach,
        error_cant_create_guest_contact,
        account_upload_error,
        book_list_load_error,
        book_detail_load_error,
        add_contacts,
        back_button_back,
        back_button_done,
        upload_uploading_message,
    }

    public interface IStringResolver
    {
        /// <summary>
        /// Takes a plain int, so nothing at compile time stops a caller from passing an id outside
        /// the enum's range.
        /// </summary>
        string GetString(int id);
        /// <summary>
        /// Maps one int id to another int id, so the value it returns can differ from the
        /// StringEnum number it was given; the result is still a number, not text.
        /// </summary>
        int ResolveStringID(int id);
    }
}
