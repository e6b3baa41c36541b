<%@ Page Language="C#" Inherits="MyPetAppointments.ProfessionalImagePage" %>
